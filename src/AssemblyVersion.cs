/*
 * Builds the assembly version by joining the major, minor and revision constants with dots, here
 * 3.3.237; RELEASE_TYPE is not part of it.
 */
[assembly: System.Reflection.AssemblyVersion(AssemblyVersion.MAJOR_VERSION + "." + AssemblyVersion.MINOR_VERSION + "." + AssemblyVersion.REVISION_VERSION)]

internal static class AssemblyVersion
{
    public const string MAJOR_VERSION = "3";
    public const string MINOR_VERSION = "3";
    public const string REVISION_VERSION = "237";
    public const string RELEASE_TYPE = "";
}

/*
 * A module-level attribute carrying one integer version, allowed once per module and not
 * inherited.
 */
namespace System.Runtime.CompilerServices
{
    [AttributeUsage( AttributeTargets.Module, AllowMultiple = false, Inherited = false )]
    internal sealed partial class RefSafetyRulesAttribute : Attribute
    {
        public readonly int Version;

        public RefSafetyRulesAttribute( int i ) => Version = i;
    }
}

/*
 * Taxation modes numbered implicitly 0 to 2, so reordering changes their numbers.
 */
namespace CALRIBEX.LANVARO.Model.Accounting
{
    public enum TaxationMode
    {
        Personal,
        Company,
        Any
    }
}

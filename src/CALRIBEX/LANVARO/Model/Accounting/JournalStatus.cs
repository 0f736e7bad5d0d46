/*
 * Journal states with explicit numbers, so Processing stays 3 although listed last.
 */
namespace CALRIBEX.LANVARO.Model.Accounting
{
    public enum JournalStatus
    {
        Open = 0,
        Finalized = 1,
        Declined = 2,
        Processing=3,
    }
}

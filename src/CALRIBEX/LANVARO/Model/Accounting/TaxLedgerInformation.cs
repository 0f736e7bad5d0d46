/*
 * Pairs a liability-filtered ledger with an expense-filtered offset account; TaxRule.Apply passes
 * both to Ledger.Book for each tax amount it books.
 */
using CALRIBEX.LANVARO.Model.Attribute;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    public class TaxLedgerInformation
    {
        [Required]
        [PersistedState]
        [Filter(typeof(CALRIBEX.LANVARO.Meta.Security.Filter.Accounting.LiabilityLedgers))]
        public virtual Ledger Ledger { get; set; }
        [Required]
        [PersistedState]
        [Filter(typeof(CALRIBEX.LANVARO.Meta.Security.Filter.Accounting.ExpenseLedgers))]
        public virtual Ledger OffsetAccount { get; set; }
    }
}

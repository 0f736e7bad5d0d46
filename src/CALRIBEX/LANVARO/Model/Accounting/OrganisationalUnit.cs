/*
 * Bundles the ledgers an organisation uses for bookings. Payment.Process books between SalesLedger
 * and AccountsReceivable, and Payment.Approve books between SalesLedger and the chosen receiving
 * ledger when the payment is not processing. Each Ledger property is limited by a filter type to
 * one kind of ledger, and every property except IsDefault is required.
 */
using CALRIBEX.LANVARO.Model.Attribute;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    public class OrganisationalUnit
    {
        [PersistedState]
        public virtual bool IsDefault { get; set; }

        [Required]
        [PersistedState]
        public virtual IOrganisation Organisation { get; set; }

        [PersistedState]
        [Filter(typeof(CALRIBEX.LANVARO.Meta.Security.Filter.Accounting.RevenueLedgers))]
        [Required]
        public virtual Ledger SalesLedger { get; set; }

        [PersistedState]
        [Filter(typeof(CALRIBEX.LANVARO.Meta.Security.Filter.Accounting.AssetLedger))]
        [Required]
        public virtual Ledger AccountsReceivable { get; set; }

        [PersistedState]
        [Filter(typeof(CALRIBEX.LANVARO.Meta.Security.Filter.Accounting.ExpenseLedgers))]
        [Required]
        public virtual Ledger PaymentFeesLedger { get; set; }

        [PersistedState]
        [Filter(typeof(CALRIBEX.LANVARO.Meta.Security.Filter.Accounting.LiabilityLedgers))]
        [Required]
        public virtual Ledger AccountsPayable { get; set; }

        [PersistedState]
        [Filter(typeof(CALRIBEX.LANVARO.Meta.Security.Filter.Accounting.ExpenseLedgers))]
        [Required]
        public virtual Ledger ExpenseLedger { get; set; }

        [PersistedState]
        [Required]
        public virtual BankAccount BankAccount { get; set; }
    }
}

/*
 * Booking flags and tax settings for one journal category. IsBookable decides
 * JournalCategory.GetStatus. Under the ConditionalAvailability attributes, VatRate is offered only
 * when HasVat is true, IncomeTaxRule only with IsIncome, and ExpenseTaxRule only with IsExpense.
 */
using CALRIBEX.LANVARO.Model.Attribute;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    public class JournalCategorySettings
    {
        [PersistedState]
        public virtual bool IsBookable { get; set; }

        [PersistedState]
        public virtual bool IsExpense { get; set; }

        [PersistedState]
        public virtual bool IsIncome { get; set; }

        [PersistedState]
        public virtual bool HasVat { get; set; }

        [PersistedState]
        [ConditionalAvailability(nameof(HasVat), true)]
        public virtual decimal VatRate { get; set; }

        [PersistedState]
        [ConditionalAvailability(nameof(IsIncome), true)]
        public virtual TaxRule IncomeTaxRule { get; set; }

        [PersistedState]
        [ConditionalAvailability(nameof(IsExpense), true)]
        public virtual TaxRule ExpenseTaxRule { get; set; }
    }
}

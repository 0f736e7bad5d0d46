/*
 * Defines the tax kinds that TaxRule books. Each has a name, a description, a liability ledger to
 * book to with an expense ledger as offset, and its own settings object holding percentage rates.
 * Value added and income taxes have a single rate. Withholding tax has a personal and a company
 * rate, chosen from the creditor's taxation mode.
 */
namespace BrasaVia.VillaManager.Model.Accounting
{
    [ModuleItem("Taxes", "Rates")]
    [PersistedEntity]
    [Artwork("taxrate")]
    public abstract class TaxRate : Entity
    {
        [PersistedState]
        [InsertPath]
        public virtual TaxLedgerInformation Ledgers { get; set; }

        [PersistedState]
        [Required]
        [DefaultSortValue]
        public virtual string Name { get; set; }

        [PersistedState]
        [PropertyContext("multiline")]
        public virtual string Description { get; set; }

        public override string ToString() => Name;
    }

    public class TaxLedgerInformation
    {
        [Required]
        [PersistedState]
        [Filter(typeof(Meta.Security.Filter.Accounting.LiabilityLedgers))]
        public virtual Ledger Ledger { get; set; }

        [Required]
        [PersistedState]
        [Filter(typeof(Meta.Security.Filter.Accounting.ExpenseLedgers))]
        public virtual Ledger OffsetAccount { get; set; }
    }

    public class WithholdingTaxSettings
    {
        [PersistedState]
        public virtual decimal PersonalRate { get; set; }

        [PersistedState]
        public virtual decimal PTRate { get; set; }
    }

    public class ValueAddedTaxSettings
    {
        [PersistedState]
        [DefaultOutput]
        public virtual decimal Rate { get; set; }
    }

    public class IncomeTaxSettings
    {
        [PersistedState]
        public virtual decimal Rate { get; set; }
    }

    [PersistedEntity]
    public class ValueAddedTax : TaxRate
    {
        [PersistedState]
        [InsertPath]
        public virtual ValueAddedTaxSettings Rates { get; set; }

        /// <summary>
        /// Rates are percentages that TaxRule divides by 100, so 21 means 21 percent. Missing
        /// settings give 0, so the tax books a zero amount.
        /// </summary>
        public virtual decimal GetRate()
        {
            if (Rates != null)
                return Rates.Rate;
            return 0;
        }
    }

    [PersistedEntity]
    public class IncomeTax : TaxRate
    {
        [PersistedState]
        [InsertPath]
        public virtual IncomeTaxSettings Rates { get; set; }

        /// <summary>
        /// Follows the same percentage and zero-default rule as ValueAddedTax.GetRate.
        /// </summary>
        public virtual decimal GetRate()
        {
            if (Rates != null)
                return Rates.Rate;
            return 0;
        }
    }

    [PersistedEntity]
    public class WithholdingTax : TaxRate
    {
        public virtual decimal GetCompanyRate()
        {
            return Rates.PTRate;
        }

        /// <summary>
        /// A null creditor falls back to the personal rate. A creditor whose mode is neither
        /// personal nor company gives 0, as do missing settings.
        /// </summary>
        public virtual decimal GetRate(ICreditor creditor)
        {
            if (Rates != null)
            {
                if(creditor == null)
                    return Rates.PersonalRate;
                else
                {
                    switch(creditor.TaxationSettings.Type)
                    {
                        case TaxationMode.Personal:
                            return Rates.PersonalRate;
                        case TaxationMode.Company:
                            return Rates.PTRate;
                    }
                }
            }
            return 0;
        }

        [PersistedState]
        [InsertPath]
        public virtual WithholdingTaxSettings Rates { get; set; }
    }
}

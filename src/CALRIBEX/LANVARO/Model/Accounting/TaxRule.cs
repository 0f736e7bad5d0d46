/*
 * Applies a set of income, value added and withholding taxes to an amount by booking one ledger
 * entry per tax. Only taxes the activity reports through GetAppliedTaxes are used. Income taxes
 * are charged on a net base that strips out any income taxes marked as included in the price.
 * Value added and withholding taxes use the full amount, and withholding also needs a creditor
 * whose taxation mode matches. The journal overload passes no creditor, so withholding never
 * applies through it.
 */
using CALRIBEX.LANVARO.Model.Attribute;
using CALRIBEX.LANVARO.Model.CRM;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    [PersistedEntity]
    [SettingsItem("Accounting", "Tax sets")]
    [Artwork("accounting", "tax")]
    public class TaxRule : Entity
    {
        [PersistedState]
        [Required]
        [Searchable]
        [DefaultSortValue]
        public virtual String Name { get; set; }

        [PersistedState]
        public virtual ISet<IncomeTaxRuleSettings> IncomeTaxes { get; set; }

        [PersistedState]
        public virtual ISet<ValueAddedTax> ValueAddedTaxes { get; set; }

        [PersistedState]
        public virtual ISet<WithholdingTax> WithholdingTaxes { get; set; }

        public virtual void Apply(Journal origin, Decimal amount, String description)
        {
            this.Apply(origin.Activity, null, origin, amount, description);
        }

        private Decimal GetTaxBase(IActivity activity, decimal amount)
        {
            var appliedTaxes = activity.GetAppliedTaxes().ToList();

            // Applied price-included taxes at 10 and 5 percent sum to 15, so 230 becomes 230 /
            // 1.15 = 200; with none included the amount is returned unchanged. IncomeTaxes must be
            // non-null here.
            var incomeTaxesPercentage = this.IncomeTaxes.Where(i => appliedTaxes.Contains(i.Tax) && i.PriceIncludedTax).Sum(i => i.Tax.Rates.Rate);
            return amount / ((100 + incomeTaxesPercentage) / 100);
        }

        public virtual void Apply(IActivity activity, ICreditor creditor, Journal origin, Decimal amount, String description)
        {
            var appliedTaxes = activity.GetAppliedTaxes().ToList();

            if (this.IncomeTaxes != null)
            {
                var taxBase = this.GetTaxBase(activity, amount);
                var incomeTaxes = this.IncomeTaxes.Where(i => appliedTaxes.Contains(i.Tax));

                foreach (var taxRule in incomeTaxes)
                {
                    // Every applied income tax is charged on the same base, included in the price
                    // or not: base 200 at 10 and 5 percent books 20 and 10.
                    var taxAmount = taxBase * (taxRule.Tax.Rates.Rate / 100);
                    Ledger.Book(origin, taxRule.Tax.Ledgers.Ledger, taxRule.Tax.Ledgers.OffsetAccount, origin.GetBookDate(), taxAmount, description);
                }
            }

            if (this.ValueAddedTaxes != null)
            {
                var valueAddedTaxes = this.ValueAddedTaxes.Where(i => appliedTaxes.Contains(i));
                foreach (var tax in valueAddedTaxes)
                {
                    // Value added tax uses the full amount passed in, e.g. 21 percent of 230 books
                    // 48.3.
                    var taxAmount = amount * (tax.Rates.Rate / 100);
                    Ledger.Book(origin, tax.Ledgers.Ledger, tax.Ledgers.OffsetAccount, origin.GetBookDate(), taxAmount, description);
                }
            }

            if (this.WithholdingTaxes != null)
            {
                var withholdingTaxes = this.WithholdingTaxes.Where(i => appliedTaxes.Contains(i));
                foreach (var tax in withholdingTaxes)
                {
                    // Skipped without a creditor, creditor taxation settings or rate settings, or
                    // when the rate's mode is neither Any nor the creditor's mode.
                    if (tax.CanApply(creditor))
                    {
                        var taxAmount = amount * (tax.Rates.Rate / 100);
                        Ledger.Book(origin, tax.Ledgers.Ledger, tax.Ledgers.OffsetAccount, origin.GetBookDate(), taxAmount, description);
                    }
                }
            }
        }

        public override String ToString()
        {
            return this.Name;
        }
    }
}

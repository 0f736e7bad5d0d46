/*
 * An expense line: a category filtered by activity, an amount, a derived tax base and a
 * withholding calculation. TransferAmount is stored as a view-only value.
 */
using CALRIBEX.LANVARO.Model.Attribute;
using System;
using CALRIBEX.LANVARO.Model;
using System.Linq;
using CALRIBEX.LANVARO.Model.CRM;
using CALRIBEX.LANVARO.Meta.Security.Filter.Accounting;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    public class ExpenseJournalItem : Component
    {
        [PersistedState]
        [DefaultOutput]
        [Filter( typeof( ExpenseCategoriesForActivity ) )]
        [Required]
        public virtual JournalCategory Category { get; set; }

        [PersistedState]
        [DefaultOutput]
        [PropertyContext( "currency" )]
        [FormatString("{0:C0}")]
        public virtual decimal Amount { get; set; }

        [PropertyContext( "currency" )]
        [FormatString( "{0:C0}" )]
        public virtual decimal TaxBase
        {
            get 
            {
                if ( Category != null && Category.Settings != null && Category.Settings.HasVat )
                {
                    // Strips VAT from a gross amount: 111 at an 11% rate gives 111 / 1.11 = 100.
                    // Without VAT settings, the amount is returned unchanged.
                    return Amount / ( ( 100 + Category.Settings.VatRate ) / 100 );
                }
                return Amount;
            }
        }

        public virtual decimal CalculateWithholdAmount( IActivity activity, ICreditor creditor )
        {
            // Withholding returns 0 without category settings or an expense tax rule.
            if (Category != null && Category.Settings != null)
            {
                var tally = 0m;
                if (Category.Settings.ExpenseTaxRule != null)
                {
                    var taxes = activity.GetAppliedTaxes().ToList();
                    // Counts only taxes that are both in the category's rule and applied to the
                    // activity, and that can apply to this creditor. A 2% rate on 1000 adds 20.
                    foreach (var tax in Category.Settings.ExpenseTaxRule.WithholdingTaxes.Where( i => taxes.Contains( i ) ))
                    {
                        if (tax.CanApply(creditor))
                        {
                            var rate = tax.Rates.Rate;
                            tally += (rate / 100) * Amount;
                        }
                    }
                }
                return tally;
            }
            else
                return 0;
        }

        /// <summary>
        /// Stored and shown, but not computed here.
        /// </summary>
        [PersistedState]
        [PropertyContext("currency")]
        [FormatString( "{0:C0}" )]
        [Availability( Availability.View )]
        public virtual decimal TransferAmount { get; set; }

        public override string ToString()
        {
            return $"{Amount:C0} on {Category}";
        }
    }
}

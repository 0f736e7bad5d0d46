/*
 * One line of a payment: an income category, an optional description, the amount received and a
 * gross amount. Payment sums ReceivedAmount for its totals and ledger bookings and passes
 * GrossAmount to the category's income tax rule.
 */
using CALRIBEX.LANVARO.Model.Attribute;
using System;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    public class PaymentJournalItem : Component
    {
        [PersistedState]
        [DefaultOutput]
        [Required]
        [Filter(typeof(CALRIBEX.LANVARO.Meta.Security.Filter.Accounting.IncomeCategoriesForActivity))]
        public virtual JournalCategory Category { get; set; }

        [PersistedState]
        public virtual String Description { get; set; }

        public virtual String GetLabel()
        {
            // A non-empty description wins; otherwise the category name is used, which needs
            // Category to be set.
            if (!String.IsNullOrEmpty(this.Description))
            {
                return this.Description;
            }
            return this.Category.Name;
        }

        [PropertyContext("currency")]
        [PersistedState]
        [DefaultOutput]
        [FormatString("{0:C0}")]
        public virtual Decimal ReceivedAmount { get; set; }

        [PropertyContext("currency")]
        [PersistedState]
        [FormatString("{0:C0}")]
        public virtual Decimal GrossAmount { get; set; }

        public override string ToString()
        {
            return String.Format("{0:C0} on {1}", this.ReceivedAmount, this.Category);
        }
    }
}

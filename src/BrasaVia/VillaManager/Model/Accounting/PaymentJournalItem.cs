/*
 * One categorised line of a payment, holding its received and gross amounts. Equality uses only
 * the category ID and the received amount, so GrossAmount does not tell two items apart.
 */
namespace BrasaVia.VillaManager.Model.Accounting
{
    public class PaymentJournalItem
    {
        [PersistedState]
        [DefaultOutput]
        [Required]
        [Filter(typeof(Meta.Security.Filter.Accounting.IncomeCategoriesForActivity))]
        public virtual JournalCategory Category { get; set; }

        [PropertyContext("currency")]
        [PersistedState]
        [DefaultOutput]
        [FormatString("{0:C0}")]
        public virtual decimal ReceivedAmount { get; set; }

        [PropertyContext("currency")]
        [PersistedState]
        [FormatString("{0:C0}")]
        public virtual decimal GrossAmount { get; set; }

        /// <summary>
        /// Items with the same category and received amount but different gross amounts hash and
        /// compare as equal. A hashed set such as Payment.Payments may therefore keep only one of
        /// them.
        /// </summary>
        public override int GetHashCode()
        {
            return $"{Category.ID}|{ReceivedAmount}".GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            // Compares the fields of the hash, and only with items of this class.
            return obj is PaymentJournalItem other && Equals(other.Category.ID, Category.ID) && other.ReceivedAmount == ReceivedAmount;
        }

        /// <summary>
        /// Needs Category to be set, since its text is part of the result.
        /// </summary>
        public override string ToString()
        {
            return $"{ReceivedAmount:c} on {Category}";
        }
    }
}

/*
 * Pairs an income tax with a flag saying whether prices already include it; TaxRule strips the
 * included rates out before charging income taxes.
 */
namespace BrasaVia.VillaManager.Model.Accounting
{
    public class IncomeTaxRuleSettings : Component
    {
        [PersistedState]
        [DefaultOutput]
        [Required]
        public virtual IncomeTax Tax { get; set; }

        [PersistedState]
        [DefaultOutput]
        public virtual bool PriceIncludedTax { get; set; }

        /// <summary>
        /// Needs Tax to be set, since both wordings read its name.
        /// </summary>
        public override string ToString()
        {
            if (PriceIncludedTax)
                return $"{Tax.Name} included in price";

            return $"{Tax.Name} excluded from price";
        }
    }
}

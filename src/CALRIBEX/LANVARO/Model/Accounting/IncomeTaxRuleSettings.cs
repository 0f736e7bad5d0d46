/*
 * Pairs a required income tax with a flag saying whether prices already include it. ToString turns
 * that into text: a tax named "Basic" with the flag off reads "Basic excluded from price".
 */
using System.Linq;
using CALRIBEX.LANVARO.Model.Attribute;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;

namespace CALRIBEX.LANVARO.Model.Accounting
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

        public override string ToString()
        {
            if (PriceIncludedTax)
                return $"{Tax.Name} included in price";

            return $"{Tax.Name} excluded from price";
        }
    }
}

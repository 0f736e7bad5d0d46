/*
 * Value added tax rate with its rate settings; GetRate returns 0 when none are set, while TaxRule
 * reads Rates.Rate directly. Its status label is fixed.
 */
using CALRIBEX.LANVARO.Model.Attribute;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    [PersistedEntity]
    public class ValueAddedTax : TaxRate
    {
        [PersistedState]
        [InsertPath]
        public virtual ValueAddedTaxSettings Rates { get; set; }

        public virtual decimal GetRate()
        {
            if(this.Rates != null)
            {
                return this.Rates.Rate;
            }
            return 0;
        }

        public override EntityStatus GetStatus()
        {
            return new EntityStatus("value added tax");
        }
    }
}

/*
 * An income tax rate whose percentage is held in nested IncomeTaxSettings. GetRate returns 0 when
 * no settings are attached, and the status is always the label "income tax".
 */
using CALRIBEX.LANVARO.Model.Attribute;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    [PersistedEntity()]
    public class IncomeTax : TaxRate
    {
        [PersistedState]
        [InsertPath]
        public virtual IncomeTaxSettings Rates { get; set; }

        public virtual decimal GetRate()
        {
            if (Rates != null)
                return Rates.Rate;

            return 0m;
        }

        public override EntityStatus GetStatus()
        {
            return new EntityStatus("income tax");
        }
    }
}

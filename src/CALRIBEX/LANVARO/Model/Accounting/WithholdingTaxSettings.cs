/*
 * Percentage and taxation mode of a withholding tax; mode Any matches every creditor that has
 * taxation settings.
 */
using CALRIBEX.LANVARO.Model.Attribute;
using System;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    public class WithholdingTaxSettings
    {
        [PersistedState]
        public virtual TaxationMode Type { get; set; }

        [PersistedState]
        public virtual Decimal Rate { get; set; }
    }
}

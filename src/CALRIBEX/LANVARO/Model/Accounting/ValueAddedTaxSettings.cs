/*
 * Holds a value added tax percentage, e.g. 21 for 21 percent.
 */
using CALRIBEX.LANVARO.Model.Attribute;
using System;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    public class ValueAddedTaxSettings
    {
        [PersistedState]
        [DefaultOutput]
        public virtual Decimal Rate { get; set; }
    }
}

/*
 * Holds the persisted rate that IncomeTax.GetRate returns when these settings are present.
 */
using CALRIBEX.LANVARO.Model.Attribute;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    public class IncomeTaxSettings
    {
        [PersistedState]
        public virtual decimal Rate { get; set; }
    }
}

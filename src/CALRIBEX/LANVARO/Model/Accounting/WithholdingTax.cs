/*
 * Tax rate that applies only to creditors whose taxation settings match its settings' mode, or to
 * any creditor with settings when that mode is Any. Without rate settings it never applies.
 */
using CALRIBEX.LANVARO.Model.Attribute;
using System;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    [PersistedEntity]
    public class WithholdingTax : TaxRate
    {
        public virtual Boolean CanApply(ICreditor creditor)
        {
            return creditor != null && creditor.TaxationSettings != null && this.Rates != null && (this.Rates.Type == TaxationMode.Any || this.Rates.Type == creditor.TaxationSettings.Type);
        }

        [PersistedState]
        [InsertPath]
        public virtual WithholdingTaxSettings Rates { get; set; }

        public override EntityStatus GetStatus()
        {
            return new EntityStatus("witholding tax");
        }
    }
}

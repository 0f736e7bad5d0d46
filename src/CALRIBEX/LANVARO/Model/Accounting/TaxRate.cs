/*
 * Abstract base for persisted tax rates, such as value added and withholding tax: a required name,
 * a description and the ledger pair that TaxRule.Apply books into. Subclasses add their own rate
 * settings and return a fixed status label.
 */
using CALRIBEX.LANVARO.Model.Attribute;
using System;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    [PersistedEntity]
    [SettingsItem("Accounting", "Tax rates")]
    [Artwork("accounting", "taxrate")]
    public abstract class TaxRate : Entity, IStatusContainer
    {
        [PersistedState]
        [InsertPath]
        public virtual TaxLedgerInformation Ledgers { get; set; }

        [PersistedState]
        [Required]
        [DefaultSortValue]
        public virtual String Name { get; set; }

        [PersistedState]
        [PropertyContext("multiline")]
        public virtual String Description { get; set; }

        public override String ToString()
        {
            return this.Name;
        }

        public abstract EntityStatus GetStatus();
    }
}

/*
 * Holds a party's tax registration: whether it has a tax number and, tied by attribute to that
 * flag, the taxation mode, number, registered name and an image of the number. WithholdingTax
 * compares this mode with its own.
 */
using CALRIBEX.LANVARO.Model.Attribute;
using System;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    public class TaxationSettings
    {
        [PersistedState]
        public virtual Boolean HasTaxNumber { get; set; }

        [PersistedState]
        [ConditionalAvailability("HasTaxNumber", true)]
        public virtual TaxationMode Type { get; set; }

        [PersistedState]
        [ConditionalAvailability("HasTaxNumber", true)]
        public virtual CALRIBEX.LANVARO.Model.CRM.EntityImage TaxNumberImage { get; set; }

        [PersistedState]
        [ConditionalAvailability("HasTaxNumber", true)]
        [Required]
        public virtual string TaxNumber { get; set; }

        [PersistedState]
        [ConditionalAvailability("HasTaxNumber", true)]
        [Required]
        public virtual string TaxableName { get; set; }
    }
}

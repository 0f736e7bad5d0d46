/*
 * Describes a persisted entity with taxation, ID card, bank and contact details and a searchable,
 * default-sorted name. WithholdingTax.CanApply reads its TaxationSettings.Type to decide whether a
 * withholding tax applies.
 */
using CALRIBEX.LANVARO.Meta.Module;
using CALRIBEX.LANVARO.Model.Attribute;
using System;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    public interface ICreditor : IEntity
    {
        [PersistedState]
        TaxationSettings TaxationSettings { get; set; }

        [PersistedState]
        IDCardInformation IDCard { get; set; }

        [PersistedState]
        BankInformation BankInformation { get; set; }

        [PersistedState]
        CALRIBEX.LANVARO.Model.CRM.ContactDetails ContactDetails { get; set; }

        [PersistedState]
        [DefaultSortValue]
        [Searchable]
        String Name { get; set; }

        bool IsOwnOrganisation();
    }
}

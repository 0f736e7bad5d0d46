/*
 * Organisation contract that is both creditor and debitor, adding a contact person and bank
 * information with persistence attributes.
 */
using CALRIBEX.LANVARO.Model.Attribute;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    public interface IOrganisation : ICreditor, IEntity, IDebitor
    {
        [PersistedStateAttribute]
        string ContactPerson { get; set; }

        [PersistedState]
        [InsertPath]
        BankInformation BankInformation
        {
            get; set;
        }
    } 
}

/*
 * Requires an entity to expose a persisted organisational unit and a searchable name that has only
 * a getter in this contract.
 */
using CALRIBEX.LANVARO.Model.Attribute;
using CALRIBEX.LANVARO.Meta.Module;
using System;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    public interface IExpenseContainer : IEntity
    {
        [PersistedState]
        [InsertPath]
        OrganisationalUnit OrganisationalUnit { get; set; }

        [Searchable]
        [PersistedState]
        String Name { get; }
    }
}

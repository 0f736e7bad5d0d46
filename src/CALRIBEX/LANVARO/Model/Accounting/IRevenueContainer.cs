/*
 * Entity tied to an organisational unit, carrying the persisted and insert-path attributes.
 */
using CALRIBEX.LANVARO.Model.Attribute;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    public interface IRevenueContainer : IEntity
    {
        [PersistedState]
        [InsertPath]
        OrganisationalUnit OrganisationalUnit { get; set; }
    }
}

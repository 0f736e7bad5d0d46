/*
 * Describes an entity tied to an organisational unit, with a persisted read-only name and a switch
 * for tax calculation.
 */
using CALRIBEX.LANVARO.Model.Accounting;

namespace BrasaVia.VillaManager.Model.Accounting;

public interface IExpenseContainer : IEntity
{
    [PersistedState]
    [InsertPath]
    OrganisationalUnit OrganisationalUnit { get; set; }

    [Searchable]
    [PersistedState]
    string Name { get; }

    bool CalculateTaxes();
}

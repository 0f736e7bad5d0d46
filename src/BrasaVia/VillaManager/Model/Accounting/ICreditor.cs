/*
 * Describes a named entity with taxation settings, which withholding tax rates read.
 */
namespace BrasaVia.VillaManager.Model.Accounting
{
    public interface ICreditor : IEntity
    {
        [PersistedState]
        [DefaultSortValue]
        string Name { get; set; }

        TaxationSettings TaxationSettings { get; set; }
    }
}

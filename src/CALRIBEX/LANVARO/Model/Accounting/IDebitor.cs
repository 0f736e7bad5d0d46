/*
 * Requires a persisted entity to have a searchable name that serves as its default sort key.
 */
using CALRIBEX.LANVARO.Model.Attribute;
using System;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    public interface IDebitor : IEntity
    {
        [PersistedState]
        [DefaultSortValue]
        [Searchable]
        String Name { get; set; }
    }
}

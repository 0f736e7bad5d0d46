/*
 * Narrows a journal query to entries that are payments, using a type test; the pointer is not
 * consulted.
 */
using BrasaVia.VillaManager.Model.Accounting;
using CALRIBEX.LANVARO;
using CALRIBEX.LANVARO.Model.DataFilter;
using System.Linq;

namespace BrasaVia.VillaManager.Meta.Security.Filter.Accounting
{
    public class RevenueJournal : EntityDataFilter<Journal>
    {
        protected override IQueryable<Journal> ApplyInternal(ContentPointer pointer, IQueryable<Journal> baseQuery)
        {
            return baseQuery.Where(i => i is Payment);
        }
    }
}

/*
 * Keeps every journal whose status is not declined, whatever its journal subtype; the pointer is
 * not consulted when filtering.
 */
using CALRIBEX.LANVARO;
using CALRIBEX.LANVARO.Model.DataFilter;
using System.Linq;
using BrasaVia.VillaManager.Model.Accounting;

namespace BrasaVia.VillaManager.Meta.Security.Filter.Accounting
{
    public class NonDeclinedExpenses : EntityDataFilter<Journal>
    {
        protected override IQueryable<Journal> ApplyInternal(ContentPointer pointer, IQueryable<Journal> baseQuery)
        {
            return baseQuery.Where(i => i.Status.Status != JournalStatus.Declined);
        }
    }
}

/*
 * Narrows a ledger query to ledgers whose settings mark them bookable, regardless of type; the
 * pointer plays no part in the result.
 */
using BrasaVia.VillaManager.Model.Accounting;
using CALRIBEX.LANVARO;
using CALRIBEX.LANVARO.Model.DataFilter;
using System.Linq;

namespace BrasaVia.VillaManager.Meta.Security.Filter.Accounting
{
    public class BookableLedgers : EntityDataFilter<Ledger>
    {
        protected override IQueryable<Ledger> ApplyInternal(ContentPointer pointer, IQueryable<Ledger> baseQuery)
        {
            return baseQuery.Where(i => i.Settings.IsBookable);
        }
    }
}

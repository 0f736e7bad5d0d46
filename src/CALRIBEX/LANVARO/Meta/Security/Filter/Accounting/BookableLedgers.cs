/*
 * Restricts a ledger query to ledgers of any type that are both bookable and not archived. The
 * pointer plays no part, and a ledger must pass both settings to remain.
 */
using System.Linq;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Model.DataFilter;

namespace CALRIBEX.LANVARO.Meta.Security.Filter.Accounting
{
    public class BookableLedgers : EntityDataFilter<Ledger>
    {
        protected override IQueryable<Ledger> ApplyInternal(ContentPointer pointer, IQueryable<Ledger> baseQuery)
        {
            return
                from i in baseQuery
                where i.Settings.IsBookable && !i.Settings.IsArchived
                select i;
        }
    }
}

/*
 * Drops ledgers whose settings mark them hidden and keeps the rest, whatever their type,
 * bookability or archive state. The pointer is not used.
 */
using System.Linq;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Model.DataFilter;

namespace CALRIBEX.LANVARO.Meta.Security.Filter.Accounting
{
    internal class VisibleLedgersOnly : EntityDataFilter<Ledger>
    {
        protected override IQueryable<Ledger> ApplyInternal(ContentPointer pointer, IQueryable<Ledger> baseQuery)
        {
            return
                from i in baseQuery
                where i.Settings.IsHidden == false
                select i;
        }
    }
}

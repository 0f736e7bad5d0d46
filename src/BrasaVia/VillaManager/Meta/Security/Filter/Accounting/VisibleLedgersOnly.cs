/*
 * Drops ledgers whose settings mark them hidden, with no check on bookability or type; the pointer
 * plays no part.
 */
using BrasaVia.VillaManager.Model.Accounting;
using CALRIBEX.LANVARO;
using CALRIBEX.LANVARO.Model.DataFilter;
using System.Linq;

namespace BrasaVia.VillaManager.Meta.Security.Filter.Accounting
{
    internal class VisibleLedgersOnly : EntityDataFilter<Ledger>
    {
        protected override IQueryable<Ledger> ApplyInternal(ContentPointer pointer, IQueryable<Ledger> baseQuery)
        {
            return baseQuery.Where(i => !i.Settings.IsHidden);
        }
    }
}

/*
 * Narrows a ledger query to bookable ledgers whose type is an asset; the pointer is ignored, so
 * every call yields the same subset.
 */
using BrasaVia.VillaManager.Model.Accounting;
using CALRIBEX.LANVARO;
using CALRIBEX.LANVARO.Model.DataFilter;
using System;
using System.Linq;

namespace BrasaVia.VillaManager.Meta.Security.Filter.Accounting
{
    public class AssetLedger : EntityDataFilter<Ledger>
    {
        protected override IQueryable<Ledger> ApplyInternal(ContentPointer pointer, IQueryable<Ledger> baseQuery)
        {
            return baseQuery.Where(i => i.Settings.IsBookable && i.Type.IsAsset);
        }
    }
}

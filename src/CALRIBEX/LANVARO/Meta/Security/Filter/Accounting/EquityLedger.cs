/*
 * Restricts a ledger query to bookable equity ledgers, with no archive check and no use of the
 * pointer, so every caller gets the same set.
 */
using System;
using System.Linq;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Model.DataFilter;

namespace CALRIBEX.LANVARO.Meta.Security.Filter.Accounting
{
    public class EquityLedger : EntityDataFilter<Ledger>
    {
        protected override IQueryable<Ledger> ApplyInternal(ContentPointer pointer, IQueryable<Ledger> baseQuery)
        {
            return
                from i in baseQuery
                where i.Settings.IsBookable
                where i.Type.IsEquity
                select i;
        }
    }
}

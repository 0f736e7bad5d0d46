/*
 * Keeps only journals that are Payment instances and drops expenses and other journal kinds. The
 * pointer is not used.
 */
using System.Linq;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Model.DataFilter;

namespace CALRIBEX.LANVARO.Meta.Security.Filter.Accounting
{
    public class RevenueJournal : EntityDataFilter<Journal>
    {
        protected override IQueryable<Journal> ApplyInternal(ContentPointer pointer, IQueryable<Journal> baseQuery)
        {
            return
                from i in baseQuery
                where i is Payment
                select i;
        }
    }
}

/*
 * Keeps every journal whose status is anything other than Declined. Although it works on Journal,
 * it does not restrict the journal kind to expenses.
 */
using System.Linq;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Model.DataFilter;

namespace CALRIBEX.LANVARO.Meta.Security.Filter.Accounting
{
    public class NonDeclinedExpenses : EntityDataFilter<Journal>
    {
        protected override IQueryable<Journal> ApplyInternal(ContentPointer pointer, IQueryable<Journal> baseQuery)
        {
            return
                from i in baseQuery
                where i.Status.Status != JournalStatus.Declined
                select i;
        }
    }
}

/*
 * Narrows a query of general activities to those that are not archived. The pointer is ignored, so
 * the result is the same for any content.
 */
using System.Linq;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Model.DataFilter;

namespace CALRIBEX.LANVARO.Meta.Security.Filter.Accounting
{
    public class ActiveActivities : EntityDataFilter<GeneralActivity>
    {
        protected override IQueryable<GeneralActivity> ApplyInternal(ContentPointer pointer, IQueryable<GeneralActivity> baseQuery)
        {
            return
                from i in baseQuery
                where !i.Archived
                select i;
        }
    }
}

/*
 * Keeps journal categories whose settings mark them as both income and bookable, as the income
 * counterpart of the expense category filter. The pointer is not used.
 */
using System.Linq;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.DataFilter;
using CALRIBEX.LANVARO.Model.Accounting;

namespace CALRIBEX.LANVARO.Meta.Security.Filter.Accounting
{
    public class IncomeJournalCategories : EntityDataFilter<JournalCategory>
    {
        protected override IQueryable<JournalCategory> ApplyInternal(ContentPointer pointer, IQueryable<JournalCategory> baseQuery)
        {
            return
                from i in baseQuery
                where i.Settings.IsIncome
                where i.Settings.IsBookable
                select i;
        }
    }
}

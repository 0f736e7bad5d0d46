/*
 * Limits journal categories to the income categories in the category set of the loaded payment's
 * activity.
 */
using System.Linq;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.DataFilter;
using CALRIBEX.LANVARO.Model.Accounting;

namespace CALRIBEX.LANVARO.Meta.Security.Filter.Accounting
{
    public class IncomeCategoriesForActivity : EntityDataFilter<JournalCategory>
    {
        protected override IQueryable<JournalCategory> ApplyInternal(ContentPointer pointer, IQueryable<JournalCategory> baseQuery)
        {
            Payment payment = EntityStore.Load<Payment>(pointer.Identifier);
            // As in the expense filter, without an activity all categories stay offered.
            if (payment.Activity == null)
                return baseQuery;
            // The IDs are gathered into a list once, so the query tests membership against fixed
            // values. An activity with no income categories leaves no category in the result.
            var allowedCategories = payment.Activity.CategorySet.IncomeCategories.Select(i => i.ID).ToList();

            return
                from i in baseQuery
                where allowedCategories.Contains(i.ID)
                select i;
        }
    }
}

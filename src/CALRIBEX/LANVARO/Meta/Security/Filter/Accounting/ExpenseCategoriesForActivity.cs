/*
 * Limits journal categories to the expense categories in the category set of the loaded expense's
 * activity. When the expense has no activity, all categories are left in.
 */
using System;
using System.Linq;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.DataFilter;
using CALRIBEX.LANVARO.Model.Accounting;

namespace CALRIBEX.LANVARO.Meta.Security.Filter.Accounting
{
    public class ExpenseCategoriesForActivity : EntityDataFilter<JournalCategory>
    {
        protected override IQueryable<JournalCategory> ApplyInternal(ContentPointer pointer, IQueryable<JournalCategory> baseQuery)
        {
            Expense expense = EntityStore.Load<Expense>(pointer.Identifier);
            if (expense.Activity != null)
            {
                // ToList reads the allowed IDs once, so the query compares against a fixed list.
                // An activity whose set has no expense categories yields an empty list, and no
                // category passes.
                var allowedCategories = expense.Activity.CategorySet.ExpenseCategories.Select(i => i.ID).ToList();

                return
                    from i in baseQuery
                    where allowedCategories.Contains(i.ID)
                    select i;
            }
            else
            {
                return baseQuery;
            }
        }
    }
}

/*
 * Limits journal categories to the expense categories in the category set of the owner of the
 * expense that the pointer identifies.
 */
using BrasaVia.VillaManager.Model.Accounting;
using CALRIBEX.LANVARO;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.DataFilter;
using System;
using System.Linq;

namespace BrasaVia.VillaManager.Meta.Security.Filter.Accounting
{
    public class ExpenseCategoriesForActivity : EntityDataFilter<JournalCategory>
    {
        protected override IQueryable<JournalCategory> ApplyInternal(ContentPointer pointer, IQueryable<JournalCategory> baseQuery)
        {
            var expense = EntityStore.Load<Expense>(pointer.Identifier);
            // The IDs are collected into a list first so the query can test membership with
            // Contains; an empty set leaves no categories.
            var allowedCategories = expense.Owner.CategorySet.ExpenseCategories.Select(i => i.ID).ToList();
            return baseQuery.Where(i => allowedCategories.Contains(i.ID));
        }
    }
}

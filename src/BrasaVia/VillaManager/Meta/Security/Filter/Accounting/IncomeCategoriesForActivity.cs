/*
 * Limits journal categories to the income categories in the category set of the owner of the
 * payment the pointer identifies.
 */
using BrasaVia.VillaManager.Model.Accounting;
using CALRIBEX.LANVARO;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.DataFilter;
using System;
using System.Linq;

namespace BrasaVia.VillaManager.Meta.Security.Filter.Accounting
{
    public class IncomeCategoriesForActivity : EntityDataFilter<JournalCategory>
    {
        protected override IQueryable<JournalCategory> ApplyInternal(ContentPointer pointer, IQueryable<JournalCategory> baseQuery)
        {
            var payment = EntityStore.Load<Payment>(pointer.Identifier);
            // The IDs are collected into a list so the query can filter with Contains; an owner
            // with no income categories yields nothing.
            var allowedCategories = payment.Owner.CategorySet.IncomeCategories.Select(i => i.ID).ToList();
            return baseQuery.Where(i => allowedCategories.Contains(i.ID));
        }
    }
}

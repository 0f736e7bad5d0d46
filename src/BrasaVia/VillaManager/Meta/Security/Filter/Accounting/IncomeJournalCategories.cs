/*
 * Keeps only journal categories whose settings mark them as both income categories and bookable;
 * the pointer plays no part.
 */
using BrasaVia.VillaManager.Model.Accounting;
using CALRIBEX.LANVARO;
using CALRIBEX.LANVARO.Model.DataFilter;
using System.Linq;

namespace BrasaVia.VillaManager.Meta.Security.Filter.Accounting
{
    public class IncomeJournalCategories : EntityDataFilter<JournalCategory>
    {
        protected override IQueryable<JournalCategory> ApplyInternal(ContentPointer pointer, IQueryable<JournalCategory> baseQuery)
        {
            return baseQuery.Where(i => i.Settings.IsIncome && i.Settings.IsBookable);
        }
    }
}

/*
 * Restricts activities to those whose expense-management assistant is the person who received the
 * expense the pointer names.
 */
using BrasaVia.VillaManager.Model.Accounting;
using CALRIBEX.LANVARO;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.DataFilter;
using System.Linq;

namespace BrasaVia.VillaManager.Meta.Security.Filter.Accounting
{
    internal class ExpenseActivityForReceiver : EntityDataFilter<GeneralActivity>
    {
        protected override IQueryable<GeneralActivity> ApplyInternal(ContentPointer pointer, IQueryable<GeneralActivity> baseQuery)
        {
            // Only a stored pointer has an expense to load, so an unsaved one skips the lookup.
            if (pointer.IsStored)
            {
                Expense activity = EntityStore.Load<Expense>(pointer.Identifier);
                if (activity.Status != null && activity.Status.ReceivedBy != null)
                {
                    return baseQuery.Where(i => i.ExpenseManagement.VirtualAssistant == activity.Status.ReceivedBy);
                }
            }
            // With no stored expense, no status or no receiver, the full query comes back
            // unfiltered rather than empty.
            return baseQuery;
        }
    }
}

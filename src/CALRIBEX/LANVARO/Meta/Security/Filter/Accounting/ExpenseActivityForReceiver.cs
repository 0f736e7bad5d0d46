/*
 * Limits activities for an expense to those whose expense management names the same virtual
 * assistant that received the expense.
 */
using System.Linq;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Model.DataFilter;

namespace CALRIBEX.LANVARO.Meta.Security.Filter.Accounting
{
    internal class ExpenseActivityForReceiver : EntityDataFilter<GeneralActivity>
    {
        protected override IQueryable<GeneralActivity> ApplyInternal(ContentPointer pointer, IQueryable<GeneralActivity> baseQuery)
        {
            // Unsaved content has no expense to load, and an expense without a status or receiver
            // gives nothing to match. In both cases the query is returned unfiltered.
            if(pointer.IsStored)
            {
                Expense expense = EntityStore.Load<Expense>(pointer.Identifier);
                if(expense.Status != null && expense.Status.ReceivedBy != null)
                {
                    return
                        from i in baseQuery
                        where i.ExpenseManagement.VirtualAssistant == expense.Status.ReceivedBy
                        select i;
                }
            }

            return baseQuery;
        }
    }
}

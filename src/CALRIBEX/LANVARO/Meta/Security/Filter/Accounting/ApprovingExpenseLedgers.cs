/*
 * Offers the ledgers an expense can be approved against. It loads the expense named by the pointer
 * and chooses a ledger type from its status.
 */
using System;
using System.Linq;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Model.DataFilter;

namespace CALRIBEX.LANVARO.Meta.Security.Filter.Accounting
{
    internal class ApprovingExpenseLedgers : EntityDataFilter<Ledger>
    {
        protected override IQueryable<Ledger> ApplyInternal(ContentPointer pointer, IQueryable<Ledger> baseQuery)
        {
            Expense expense = EntityStore.Load<Expense>(pointer.Identifier);
            // Internal processing picks expense ledgers, and any other status, including a null
            // Status, falls through to asset ledgers. Both branches keep only bookable,
            // non-archived ledgers.
            if(expense.Status != null && expense.Status.IsInternalProcessing)
            {
                return
                    from i in baseQuery
                    where i.Settings.IsBookable && !i.Settings.IsArchived
                    where i.Type.IsExpense
                    select i;
            }
            else
            {
                return
                    from i in baseQuery
                    where i.Settings.IsBookable && !i.Settings.IsArchived
                    where i.Type.IsAsset
                    select i;
            }
        }
    }
}

/*
 * Offers the ledgers a payment can be approved against. It loads the payment named by the pointer
 * and chooses a ledger type from its status.
 */
using System;
using System.Linq;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Model.DataFilter;

namespace CALRIBEX.LANVARO.Meta.Security.Filter.Accounting
{
    internal class ApprovingPaymentLedgers : EntityDataFilter<Ledger>
    {
        protected override IQueryable<Ledger> ApplyInternal(ContentPointer pointer, IQueryable<Ledger> baseQuery)
        {
            Payment payment = EntityStore.Load<Payment>(pointer.Identifier);
            // Internal processing picks revenue ledgers, and any other or null status picks asset
            // ledgers. Unlike the expense variant, neither branch excludes archived ledgers.
            if(payment.Status != null && payment.Status.IsInternalProcessing)
            {
                return
                    from i in baseQuery
                    where i.Settings.IsBookable
                    where i.Type.IsRevenue
                    select i;
            }
            else
            {
                return
                    from i in baseQuery
                    where i.Settings.IsBookable
                    where i.Type.IsAsset
                    select i;
            }
        }
    }
}

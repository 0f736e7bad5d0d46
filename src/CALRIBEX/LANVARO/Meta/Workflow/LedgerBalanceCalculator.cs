/*
 * Recomputes the balance of each ledger the entity store query returns, as a package step.
 */
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Workflow;
using System.Threading.Tasks;

namespace CALRIBEX.LANVARO.Meta.Workflow
{
    public class LedgerBalanceCalculator : IPackage
    {
        public Task Apply()
        {
            foreach (Ledger ledger in EntityStore.Query<Ledger>())
            {
                LedgerMutation.CalculateBalance(ledger, true);

            }
            // The loop runs synchronously, so the returned task is already complete when Apply
            // returns.
            return Task.CompletedTask;
        }
    }
}

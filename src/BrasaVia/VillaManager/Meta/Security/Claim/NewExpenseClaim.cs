using BrasaVia.VillaManager.Model.Accounting;
using CALRIBEX.LANVARO;
using CALRIBEX.LANVARO.Security;
using CALRIBEX.LANVARO.Security.AccessPolicy;
using CALRIBEX.LANVARO.Security.Claim;

namespace BrasaVia.VillaManager.Meta.Security.Claim
{
    public class NewExpenseClaim : InstanceClaim<Expense>
    {
        protected override bool CanApply(Expense entity)
        {
            // Applies only to pending expenses with no booked expense or liability lines; null and
            // empty lists count alike, and a missing status never matches.
            return entity.Status != null && entity.Status.Status == JournalStatus.Pending && ((entity.Expenses == null || entity.Expenses.Count == 0) && (entity.Liabilities == null || entity.Liabilities.Count == 0));
        }

        protected override void Set(CodedAccessPolicyBuilder<Expense> policy)
        {
            // Amounts stay hidden and approval or refiling stays blocked until the expense has
            // lines booked.
            policy.DenyRead(i => i.Amount);
            policy.DenyRead(i => i.TransferAmount);
            policy.DenyMethod(i => i.Approve((Ledger)null, 0m));
            policy.DenyMethod(i => i.ApproveAsLiability((Ledger)null));
            policy.DenyMethod(i => i.Refile());
        }
    }
}

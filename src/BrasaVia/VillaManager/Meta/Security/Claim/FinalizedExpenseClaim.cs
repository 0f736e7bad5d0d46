/*
 * Keeps an expense locked once its status is finalized or declined. When that holds, the policy
 * blocks approval, approval as a liability, and declining again. It also denies every field update
 * and deletion.
 */
using BrasaVia.VillaManager.Model.Accounting;
using CALRIBEX.LANVARO;
using CALRIBEX.LANVARO.Security;
using CALRIBEX.LANVARO.Security.AccessPolicy;
using CALRIBEX.LANVARO.Security.Claim;
using System;

namespace BrasaVia.VillaManager.Meta.Security.Claim
{
    public class FinalizedExpenseClaim : InstanceClaim<Expense>
    {
        protected override bool CanApply(Expense entity)
        {
            // An expense with no status object never matches, so this claim leaves it open.
            return entity.Status != null && (entity.Status.Status == JournalStatus.Finalized || entity.Status.Status == JournalStatus.Declined);
        }

        protected override void Set(CodedAccessPolicyBuilder<Expense> policy)
        {
            policy.DenyMethod(i => i.Approve((Ledger)null, 0m));
            policy.DenyMethod(i => i.ApproveAsLiability((Ledger)null));
            policy.DenyMethod(i => i.Decline(String.Empty));

            policy.DenyAllUpdate();
            policy.DenyDelete();
        }
    }
}

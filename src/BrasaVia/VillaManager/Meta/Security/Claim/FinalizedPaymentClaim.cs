/*
 * Keeps a payment locked once its status is finalized or declined. When that holds, the policy
 * blocks finalizing, declining, approving and approving as revenue. It also denies all field
 * updates and deletion.
 */
using BrasaVia.VillaManager.Model.Accounting;
using CALRIBEX.LANVARO;
using CALRIBEX.LANVARO.Security;
using CALRIBEX.LANVARO.Security.AccessPolicy;
using CALRIBEX.LANVARO.Security.Claim;
using System;

namespace BrasaVia.VillaManager.Meta.Security.Claim
{
    public class FinalizedPaymentClaim : InstanceClaim<Payment>
    {
        protected override bool CanApply(Payment entity)
        {
            // The null check comes first, so a payment without a status is skipped rather than
            // failing here.
            return entity.Status != null && (entity.Status.Status == JournalStatus.Finalized || entity.Status.Status == JournalStatus.Declined);
        }

        protected override void Set(CodedAccessPolicyBuilder<Payment> policy)
        {
            policy.DenyMethod(i => i.Finalize((Ledger)null));
            policy.DenyMethod(i => i.Decline(String.Empty));
            policy.DenyMethod(i => i.Approve((Ledger)null));
            policy.DenyMethod(i => i.ApproveAsRevenue((Ledger)null));

            policy.DenyAllUpdate();
            policy.DenyDelete();
        }
    }
}

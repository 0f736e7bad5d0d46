/*
 * Locks a payment whose status is Finalized or Declined by denying approval, decline, deletion and
 * updates. A payment with no status does not match.
 */
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Security.AccessPolicy;
using CALRIBEX.LANVARO.Security.Claim;

namespace CALRIBEX.LANVARO.Meta.Security.Claim
{
    public class FinalizedPaymentClaim : Claim<Payment>
    {
        protected override bool CanApply(Payment entity)
        {
            return entity.Status != null && (entity.Status.Status == JournalStatus.Finalized || entity.Status.Status == JournalStatus.Declined);
        }

        protected override void Set(CodedAccessPolicyBuilder<Payment> policy)
        {
            policy.DenyMethod(i => i.Decline(string.Empty));
            policy.DenyMethod(i => i.Approve(null));
            // Invoice is denied by name, and then DenyAllUpdate is added as well.
            policy.DenyUpdate(i => i.Invoice);
            policy.DenyAllUpdate();

            policy.DenyDelete();
        }
    }
}

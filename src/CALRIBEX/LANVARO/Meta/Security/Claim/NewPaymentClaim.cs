using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Security.Claim;
using CALRIBEX.LANVARO.Security.AccessPolicy;

namespace CALRIBEX.LANVARO.Meta.Security.Claim
{
    public class NewPaymentClaim : Claim<Payment>
    {
        /// <summary>
        /// Applies only to an open payment with no linked payments; a null collection counts as
        /// empty, and a null status never matches.
        /// </summary>
        protected override bool CanApply(Payment entity)
        => entity.Status != null && entity.Status.Status == JournalStatus.Open && (entity.Payments == null || entity.Payments.Count == 0);

        protected override void Set(CodedAccessPolicyBuilder<Payment> policy)
        {
            // Both amounts stay hidden and approval and refiling stay blocked while this applies.
            policy.DenyRead((i) => i.GrossAmount);
            policy.DenyRead((i) => i.ReceivedAmount);
            policy.DenyMethod((i) => i.Approve(null));
            policy.DenyMethod((i) => i.Refile());
        }
    }
}

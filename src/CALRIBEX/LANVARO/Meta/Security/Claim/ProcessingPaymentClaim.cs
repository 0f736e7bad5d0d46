/*
 * While a payment is in processing status, denies declining it; other statuses are untouched by
 * this claim.
 */
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Security.Claim;
using CALRIBEX.LANVARO.Security.AccessPolicy;

namespace CALRIBEX.LANVARO.Meta.Security.Claim
{
    public class ProcessingPaymentClaim : Claim<Payment>
    {
        /// <summary>
        /// The null check comes first, so a payment without a status never matches.
        /// </summary>
        protected override bool CanApply(Payment entity)
        => entity.Status != null && entity.Status.Status == JournalStatus.Processing;

        protected override void Set(CodedAccessPolicyBuilder<Payment> policy)
        { 
            policy.DenyMethod((i) => i.Decline(string.Empty));
        }
    }
}

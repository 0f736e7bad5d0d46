/*
 * While a payment is open, denies refiling it and hides its ReceivedBy value.
 */
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Security.Claim;
using CALRIBEX.LANVARO.Security.AccessPolicy;

namespace CALRIBEX.LANVARO.Meta.Security.Claim
{
    public class OpenPaymentClaim : Claim<Payment>
    {
        /// <summary>
        /// A null status never matches; unlike NewPaymentClaim, linked payments do not affect
        /// whether this applies.
        /// </summary>
        protected override bool CanApply(Payment entity)
        => entity.Status != null && entity.Status.Status == JournalStatus.Open;

        protected override void Set(CodedAccessPolicyBuilder<Payment> policy)
        { 
            policy.DenyMethod((i) => i.Refile());
            policy.DenyRead((i) => i.ReceivedBy);
        }
    }
}

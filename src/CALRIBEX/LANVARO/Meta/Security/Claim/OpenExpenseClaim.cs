/*
 * While an expense is open, denies refiling it and hides its PaidWith value.
 */
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Security.Claim;
using CALRIBEX.LANVARO.Security.AccessPolicy;

namespace CALRIBEX.LANVARO.Meta.Security.Claim
{
    public class OpenExpenseClaim : Claim<Expense>
    {
        /// <summary>
        /// A null status never matches; unlike NewExpenseClaim, linked expenses or liabilities do
        /// not matter here.
        /// </summary>
        protected override bool CanApply(Expense entity)
        => entity.Status != null && entity.Status.Status == JournalStatus.Open;

        protected override void Set(CodedAccessPolicyBuilder<Expense> policy)
        { 
            policy.DenyMethod((i) => i.Refile());
            policy.DenyRead((i) => i.PaidWith);
        }
    }
}

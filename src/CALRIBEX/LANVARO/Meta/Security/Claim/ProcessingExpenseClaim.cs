/*
 * While an expense is in Processing status, only declining it is denied. This claim does not
 * restrict approval or updates, and an expense with no status does not match.
 */
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Security.AccessPolicy;
using CALRIBEX.LANVARO.Security.Claim;

namespace CALRIBEX.LANVARO.Meta.Security.Claim
{
    public class ProcessingExpenseClaim : Claim<Expense>
    {
        protected override bool CanApply(Expense entity)
        {
            return entity.Status != null && entity.Status.Status == JournalStatus.Processing;
        } 

        protected override void Set(CodedAccessPolicyBuilder<Expense> policy)
        {
            policy.DenyMethod(i => i.Decline(string.Empty));
        }
    }
}

/*
 * Once an expense has a declarer, its Invoice member can no longer be updated. Expenses with a
 * null Declarer do not match.
 */
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Security.AccessPolicy;
using CALRIBEX.LANVARO.Security.Claim;

namespace CALRIBEX.LANVARO.Meta.Security.Claim
{
    public class UploadedExpenseClaim : Claim<Expense>
    {
        protected override bool CanApply(Expense entity)
        {
            return entity.Declarer != null;
        }
        
        protected override void Set(CodedAccessPolicyBuilder<Expense> policy)
        {
            policy.DenyUpdate(i => i.Invoice);
        }
    }
}

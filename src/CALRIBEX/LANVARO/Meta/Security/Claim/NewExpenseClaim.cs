using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Security.Claim;
using CALRIBEX.LANVARO.Security.AccessPolicy;

namespace CALRIBEX.LANVARO.Meta.Security.Claim
{
    public class NewExpenseClaim : Claim<Expense>
    {
        /// <summary>
        /// Applies only to an open expense that has no linked expenses and no linked liabilities; a
        /// null collection counts as empty, and a null status never matches.
        /// </summary>
        protected override bool CanApply(Expense entity)
        => entity.Status != null && entity.Status.Status == JournalStatus.Open && (entity.Expenses == null || entity.Expenses.Count == 0) && (entity.Liabilities == null || entity.Liabilities.Count == 0);

        protected override void Set(CodedAccessPolicyBuilder<Expense> policy)
        {
            // Amounts stay hidden and approval and refiling stay blocked until the expense leaves
            // this state.
            policy.DenyRead((i) => i.Amount);
            policy.DenyRead((i) => i.TransferAmount);
            policy.DenyMethod((i) => i.Approve(null, 0.0M));
            policy.DenyMethod((i) => i.Refile());
        }
    }
}

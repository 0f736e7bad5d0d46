/*
 * Locks an expense once its status is Finalized or Declined. CanApply tests the status, and Set
 * records denials on the policy builder for approving, declining, deleting and updating a listed
 * set of members. An expense without a status never matches.
 */
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Security.AccessPolicy;
using CALRIBEX.LANVARO.Security.Claim;

namespace CALRIBEX.LANVARO.Meta.Security.Claim
{
    public class FinalizedExpenseClaim : Claim<Expense>
    {
        protected override bool CanApply(Expense entity)
        {
            // A null Status returns false before Status.Status is read, so an expense with no
            // status yet raises no exception here.
            return entity.Status != null && (entity.Status.Status == JournalStatus.Finalized || entity.Status.Status == JournalStatus.Declined);
        }

        protected override void Set(CodedAccessPolicyBuilder<Expense> policy)
        {
            policy.DenyMethod(i => i.Approve(null, 0));
            policy.DenyMethod(i => i.Decline(string.Empty));

            policy.DenyUpdate(i => i.Activity);
            policy.DenyUpdate(i => i.Declarer);
            policy.DenyUpdate(i => i.Creditor);
            policy.DenyUpdate(i => i.NoWithholdingTax);
            policy.DenyUpdate(i => i.PaidWith);
            policy.DenyUpdate(i => i.Invoice);
            policy.DenyUpdate(i => i.Expenses);
            policy.DenyUpdate(i => i.Liabilities);
            policy.DenyUpdate(i => i.Status.ReceivedDate);
            policy.DenyUpdate(i => i.BankInformation);

            policy.DenyDelete();
        }
    }
}

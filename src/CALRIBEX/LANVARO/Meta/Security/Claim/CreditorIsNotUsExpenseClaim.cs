/*
 * Blocks approving an expense as revenue when its creditor is missing or fails IsOwnOrganisation,
 * pairing an applicability test with a policy denial.
 */
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Model.Consulting;
using CALRIBEX.LANVARO.Security.AccessPolicy;
using CALRIBEX.LANVARO.Security.Claim;

namespace CALRIBEX.LANVARO.Meta.Security.Claim
{
	internal class CreditorIsNotUsExpenseClaim : Claim<Expense>
	{
		protected override bool CanApply(Expense entity)
		{
            // A null creditor also counts as applicable, so the denial covers expenses with no
            // creditor.
            return entity.Creditor == null || !entity.Creditor.IsOwnOrganisation();
		}

		protected override void Set(CodedAccessPolicyBuilder<Expense> policy)
		{
            // The null argument only identifies the method being denied.
            policy.DenyMethod((i) => i.ApproveAsRevenue(null));
		}
	}
}

/*
 * Applies to expenses in the Open journal status, blocking refiling and hiding the PaidWith value.
 */
using BrasaVia.VillaManager.Model.Accounting;
using CALRIBEX.LANVARO.Model.Domain;
using CALRIBEX.LANVARO.Model.Meta;
using CALRIBEX.LANVARO.Security.AccessPolicy;
using CALRIBEX.LANVARO.Security.Claim;

namespace BrasaVia.VillaManager.Meta.Security.Claim;

/// <inheritdoc />
public class OpenExpenseClaim : InstanceClaim<Expense>
{
	/// <inheritdoc />
	protected override bool CanApply( Expense entity )
	{
		// An expense with no Status is not treated as open, so the claim does not apply to it.
		return entity.Status != null && entity.Status.Status == JournalStatus.Open;
	}

	/// <inheritdoc />
	protected override void Set( CodedAccessPolicyBuilder<Expense> policy )
	{
		policy.DenyMethod( i => i.Refile() );
		policy.DenyRead( i => i.PaidWith );
	}
}

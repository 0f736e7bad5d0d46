/*
 * Applies to payments in the Open journal status, denying finalizing and refiling and hiding
 * ReceivedBy.
 */
using BrasaVia.VillaManager.Model.Accounting;
using CALRIBEX.LANVARO.Model.Domain;
using CALRIBEX.LANVARO.Model.Meta;
using CALRIBEX.LANVARO.Security.AccessPolicy;
using CALRIBEX.LANVARO.Security.Claim;

namespace BrasaVia.VillaManager.Meta.Security.Claim;

/// <inheritdoc />
public class OpenPaymentClaim : InstanceClaim<Payment>
{
	/// <inheritdoc />
	protected override bool CanApply( Payment entity )
	{
		// Unlike the new-payment check, a null Status is tolerated here and simply means the claim
		// does not apply.
		return entity.Status != null && entity.Status.Status == JournalStatus.Open;
	}

	/// <inheritdoc />
	protected override void Set( CodedAccessPolicyBuilder<Payment> policy )
	{
		policy.DenyMethod( i => i.Finalize( null ) );
		policy.DenyMethod( i => i.Refile() );
		policy.DenyRead( i => i.ReceivedBy );
	}
}

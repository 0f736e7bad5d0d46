/*
 * Applies to payments in the Processing status, denying decline, both approval methods and
 * refiling, and hiding ReceivedBy.
 */
using BrasaVia.VillaManager.Model.Accounting;
using CALRIBEX.LANVARO.Model.Domain;
using CALRIBEX.LANVARO.Model.Meta;
using CALRIBEX.LANVARO.Security.AccessPolicy;
using CALRIBEX.LANVARO.Security.Claim;

namespace BrasaVia.VillaManager.Meta.Security.Claim;

/// <inheritdoc />
public class ProcessingPaymentClaim : InstanceClaim<Payment>
{
	/// <inheritdoc />
	protected override bool CanApply( Payment entity )
	{
		// A null Status means no match; an Open payment is matched by the open and new payment
		// claims instead.
		return entity.Status != null && entity.Status.Status == JournalStatus.Processing;
	}

	/// <inheritdoc />
	protected override void Set( CodedAccessPolicyBuilder<Payment> policy )
	{
		policy.DenyMethod( i => i.Decline( string.Empty ) );
		policy.DenyMethod( i => i.Approve( null ) );
		policy.DenyMethod( i => i.ApproveAsRevenue( null ) );
		policy.DenyMethod( i => i.Refile() );
		policy.DenyRead( i => i.ReceivedBy );
	}
}

/*
 * Treats an open payment with no linked payments as new, hiding its gross and received amounts and
 * blocking approval, approval as revenue and refiling.
 */
using BrasaVia.VillaManager.Model.Accounting;
using CALRIBEX.LANVARO.Model.Meta;
using CALRIBEX.LANVARO.Security.AccessPolicy;
using CALRIBEX.LANVARO.Security.Claim;

namespace BrasaVia.VillaManager.Meta.Security.Claim;

/// <inheritdoc />
public class NewPaymentClaim : InstanceClaim<Payment>
{
	/// <inheritdoc />
	protected override bool CanApply( Payment entity )
	{
		// Status must be set, as it is dereferenced directly; a null Payments list counts as
		// empty, same as a count of zero.
		return entity.Status!.Status == JournalStatus.Open && (entity.Payments == null || entity.Payments.Count == 0);
	}

	/// <inheritdoc />
	protected override void Set( CodedAccessPolicyBuilder<Payment> policy )
	{
		policy.DenyRead( i => i.GrossAmount );
		policy.DenyRead( i => i.ReceivedAmount );
		policy.DenyMethod( i => i.Approve( null ) );
		policy.DenyMethod( i => i.ApproveAsRevenue( null ) );
		policy.DenyMethod( i => i.Refile() );
	}
}

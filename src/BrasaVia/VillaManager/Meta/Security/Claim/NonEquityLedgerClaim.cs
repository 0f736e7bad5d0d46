/*
 * Applies to ledgers whose type is not equity and denies adding equity to them.
 */
using BrasaVia.VillaManager.Model.Accounting;
using CALRIBEX.LANVARO.Model.Domain;
using CALRIBEX.LANVARO.Model.Meta;
using CALRIBEX.LANVARO.Security.AccessPolicy;
using CALRIBEX.LANVARO.Security.Claim;

namespace BrasaVia.VillaManager.Meta.Security.Claim;

/// <inheritdoc />
public class NonEquityLedgerClaim : InstanceClaim<Ledger>
{
	/// <inheritdoc />
	protected override bool CanApply( Ledger entity )
	{
		// A ledger with a null Type also qualifies, so the denial covers untyped ledgers too.
		return entity.Type == null || !entity.Type.IsEquity;
	}

	/// <inheritdoc />
	protected override void Set( CodedAccessPolicyBuilder<Ledger> policy )
	{
		policy.DenyMethod( i => i.AddEquity( null, 0, null ) );
	}
}

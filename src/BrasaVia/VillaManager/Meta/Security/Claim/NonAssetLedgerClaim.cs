/*
 * Applies to ledgers that are not asset ledgers; its policy adds no restrictions.
 */
using BrasaVia.VillaManager.Model.Accounting;
using CALRIBEX.LANVARO.Model.Domain;
using CALRIBEX.LANVARO.Model.Meta;
using CALRIBEX.LANVARO.Security.AccessPolicy;
using CALRIBEX.LANVARO.Security.Claim;

namespace BrasaVia.VillaManager.Meta.Security.Claim;

/// <inheritdoc />
public class NonAssetLedgerClaim : InstanceClaim<Ledger>
{
	/// <inheritdoc />
	protected override bool CanApply( Ledger entity )
	{
		// A ledger without a type counts as non-asset, so the claim applies to it.
		return entity.Type == null || !entity.Type.IsAsset;
	}

	/// <inheritdoc />
	protected override void Set( CodedAccessPolicyBuilder<Ledger> policy )
	{
	}
}

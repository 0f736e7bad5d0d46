/*
 * Applies to ledgers whose type is not a liability and denies filing corrections on them.
 */
using System;
using BrasaVia.VillaManager.Model.Accounting;
using CALRIBEX.LANVARO.Model.Domain;
using CALRIBEX.LANVARO.Model.Meta;
using CALRIBEX.LANVARO.Security.AccessPolicy;
using CALRIBEX.LANVARO.Security.Claim;

namespace BrasaVia.VillaManager.Meta.Security.Claim;

/// <inheritdoc />
public class NonLiabilityLedgerClaim : InstanceClaim<Ledger>
{
	/// <inheritdoc />
	protected override bool CanApply( Ledger entity )
	{
		// A null Type counts as non-liability, so untyped ledgers also lose access to
		// FileCorrection.
		return entity.Type == null || !entity.Type.IsLiability;
	}

	/// <inheritdoc />
	protected override void Set( CodedAccessPolicyBuilder<Ledger> policy )
	{
		policy.DenyMethod( i => i.FileCorrection( false, DateTime.Now, null, 0, null ) );
	}
}

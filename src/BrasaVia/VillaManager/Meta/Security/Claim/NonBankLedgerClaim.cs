/*
 * Applies to ledgers not tied to a bank account and denies adding interest or bank costs to them.
 */
using System;
using BrasaVia.VillaManager.Model.Accounting;
using CALRIBEX.LANVARO.Model.Meta;
using CALRIBEX.LANVARO.Security.AccessPolicy;
using CALRIBEX.LANVARO.Security.Claim;

namespace BrasaVia.VillaManager.Meta.Security.Claim;

/// <inheritdoc />
public class NonBankLedgerClaim : InstanceClaim<Ledger>
{
	/// <inheritdoc />
	protected override bool CanApply( Ledger entity )
	{
		// A ledger with no Bank, or whose Bank is not a bank account, qualifies.
		return entity.Bank == null || !entity.Bank.IsBankAccount;
	}

	/// <inheritdoc />
	protected override void Set( CodedAccessPolicyBuilder<Ledger> policy )
	{
		policy.DenyMethod( i => i.AddInterest( false, DateTime.Now, 0 ) );
		policy.DenyMethod( i => i.AddBankCosts( false, DateTime.Now, 0 ) );
	}
}

/*
 * Denies adding equity to any ledger whose type is not equity.
 */
using System;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Security.Claim;
using CALRIBEX.LANVARO.Security.AccessPolicy;

namespace CALRIBEX.LANVARO.Meta.Security.Claim
{
    public class NonEquityLedgerClaim : Claim<Ledger>
    {
        /// <summary>
        /// An untyped ledger (null Type) matches, so it cannot receive equity either.
        /// </summary>
        protected override bool CanApply(Ledger entity)
        => entity.Type == null ? true : !entity.Type.IsEquity;

        protected override void Set(CodedAccessPolicyBuilder<Ledger> policy)
        { 
            policy.DenyMethod((i) => i.AddEquity(null, 0.0M, null));
        }
    }
}

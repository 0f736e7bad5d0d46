/*
 * Denies filing a liability correction on any ledger whose type is not a liability.
 */
using System;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Security.Claim;
using CALRIBEX.LANVARO.Security.AccessPolicy;

namespace CALRIBEX.LANVARO.Meta.Security.Claim
{
    public class NonLiabilityLedgerClaim : Claim<Ledger>
    {
        /// <summary>
        /// A null Type returns true, so untyped ledgers are barred too.
        /// </summary>
        protected override bool CanApply(Ledger entity)
        => entity.Type == null ? true : !entity.Type.IsLiability;

        protected override void Set(CodedAccessPolicyBuilder<Ledger> policy)
        { 
            policy.DenyMethod((i) => i.FileLiabilityCorrection(false, DateTime.Now, null, 0.0M, null));
        }
    }
}

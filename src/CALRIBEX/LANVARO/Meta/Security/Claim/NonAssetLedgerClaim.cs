/*
 * Denies the asset-correction method on ledgers that are not asset ledgers.
 */
using System;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Security.Claim;
using CALRIBEX.LANVARO.Security.AccessPolicy;

namespace CALRIBEX.LANVARO.Meta.Security.Claim
{
    public class NonAssetLedgerClaim : Claim<Ledger>
    {
        /// <summary>
        /// A null Type yields true, so an untyped ledger is also denied asset corrections.
        /// </summary>
        protected override bool CanApply(Ledger entity)
        => entity.Type == null ? true : !entity.Type.IsAsset;

        protected override void Set(CodedAccessPolicyBuilder<Ledger> policy)
        { 
            policy.DenyMethod((i) => i.FileAssetCorrection(false, DateTime.Now, null, 0.0M, null));
        }
    }
}

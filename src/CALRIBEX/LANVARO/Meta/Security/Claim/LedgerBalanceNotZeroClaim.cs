/*
 * Blocks archiving a ledger while its balance is not zero. For example, a balance of -5 matches
 * and archiving is denied, while a balance of 0 does not match.
 */
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Security.AccessPolicy;
using CALRIBEX.LANVARO.Security.Claim;

namespace CALRIBEX.LANVARO.Meta.Security.Claim
{
    public class LedgerBalanceNotZeroClaim : Claim<Ledger>
    {
        protected override bool CanApply(Ledger entity)
        {
            return entity.Balance != 0;
        }

        protected override void Set(CodedAccessPolicyBuilder<Ledger> policy)
        {
            policy.DenyArchive();
        }
    }
}

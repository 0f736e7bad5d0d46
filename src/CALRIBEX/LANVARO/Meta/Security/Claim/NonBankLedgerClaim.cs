/*
 * Denies adding interest and bank costs to any ledger that is not a bank account.
 */
using System;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Security.Claim;
using CALRIBEX.LANVARO.Security.AccessPolicy;

namespace CALRIBEX.LANVARO.Meta.Security.Claim
{
    public class NonBankLedgerClaim : Claim<Ledger>
    {
        /// <summary>
        /// Checks Bank rather than Type; a null Bank counts as non-bank, so both denials apply.
        /// </summary>
        protected override bool CanApply(Ledger entity)
        => entity.Bank == null ? true : !entity.Bank.IsBankAccount;

        protected override void Set(CodedAccessPolicyBuilder<Ledger> policy)
        { 
            policy.DenyMethod((i) => i.AddInterest(false, DateTime.Now, 0.0M));
            policy.DenyMethod((i) => i.AddBankCosts(false, DateTime.Now, 0.0M));
        }
    }
}

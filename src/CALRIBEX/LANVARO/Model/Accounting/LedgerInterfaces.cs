/*
 * Holds bank details in two shapes: BankInformation, a component with a bank, account name and
 * account number, and BankAccount, a persisted entity that adds address lines, a currency and
 * several bank codes.
 */
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Model.Attribute;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    public class BankInformation : Component
    {
        [PersistedState]
        public virtual Bank Bank { get; set; }

        [PersistedState]
        public virtual string AccountName { get; set; }

        [PersistedState]
        public virtual string AccountNumber { get; set; }
    }

    [PersistedEntity]
    public class BankAccount : Entity
    {
        [PersistedState]
        public virtual Bank Bank { get; set; }

        [PersistedState]
        public virtual string AccountName { get; set; }

        [PersistedState]
        public virtual string AccountNumber { get; set; }


        [PersistedState]
        public virtual string AddressLine1 { get; set; }

        [PersistedState]
        public virtual string AddressLine2 { get; set; }

        [PersistedState]
        public virtual string Currency { get; set; }

        [PersistedState]
        public virtual string BankCode { get; set; }

        [PersistedState]
        public virtual string ClearingCode { get; set; }

        [PersistedState]
        public virtual string SwiftCode { get; set; }

        /// <summary>
        /// Joins the bank's name and the account number with a single space between them.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1}", this.Bank.Name, this.AccountNumber);
        }
    }
}

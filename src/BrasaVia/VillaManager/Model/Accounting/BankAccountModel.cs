/*
 * Two shapes of bank account: LocalBankAccount is a component holding bank, holder name and
 * number, while BankAccount is a separate persisted entity that adds address, currency and routing
 * codes.
 */
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Attribute;
using System;

namespace BrasaVia.VillaManager.Model.Accounting
{
    public class LocalBankAccount : Component
    {
        [PersistedState]
        public virtual Bank Bank { get; set; }

        [PersistedState]
        public virtual string AccounName { get; set; }

        [PersistedState]
        public virtual string AccountNumber { get; set; }
    }

    [PersistedEntity]
    public class BankAccount : Entity
    {
        [PersistedState]
        public virtual Bank Bank { get; set; }

        [PersistedState]
        public virtual string AccounName { get; set; }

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
        /// Bank must be set, since its Name is read directly; the text is the bank name, a space,
        /// then the account number.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0} {1}", this.Bank.Name, this.AccountNumber);
        }
    }

}

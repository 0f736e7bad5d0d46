/*
 * Holds bank account details as a Component: a Bank reference with an account name and number,
 * each marked PersistedState.
 */
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Attribute;

namespace BrasaVia.VillaManager.Model.Accounting;

public class BankInformation : Component
{
    [PersistedState]
    public virtual Bank Bank { get; set; }

    [PersistedState]
    public virtual string AccountName { get; set; }

    [PersistedState]
    public virtual string AccountNumber { get; set; }
}

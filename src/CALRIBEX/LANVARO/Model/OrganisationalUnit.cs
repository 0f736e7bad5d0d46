/*
 * Groups an organisation's accounting configuration: a tax flag, the debitor, sales and expense
 * ledgers, and a bank account, each tagged PersistedState. Every reference property also carries
 * Required, but the tax flag does not.
 */
using BrasaVia.VillaManager.Meta.Security.Filter.Accounting;
using CALRIBEX.LANVARO.Model.Attribute;

namespace CALRIBEX.LANVARO.Model
{
   public class OrganisationalUnit
   {
      [PersistedState]
      public virtual bool CalculateTaxes { get; set; }

      [PersistedState]
      [Required]
      public virtual BrasaVia.VillaManager.Model.Accounting.IDebitor Organisation { get; set; }

      [PersistedState]
      [Filter( typeof( RevenueLedgers ) )]
      [Required]
      public virtual BrasaVia.VillaManager.Model.Accounting.Ledger SalesLedger { get; set; }

      [PersistedState]
      [Filter( typeof( ExpenseLedgers ) )]
      [Required]
      public virtual BrasaVia.VillaManager.Model.Accounting.Ledger ExpenseLedger { get; set; }
      
      [PersistedState]
      [Required]
      public virtual BrasaVia.VillaManager.Model.Accounting.BankAccount BankAccount { get; set; }
   }
}

/*
 * Holds a single general activity setting, tagged PersistedState and Required.
 */
using CALRIBEX.LANVARO.Model.Attribute;

namespace CALRIBEX.LANVARO.Model
{
   public class AccountingSettings
   {
      [PersistedState]
      [Required]
      public virtual BrasaVia.VillaManager.Model.Accounting.GeneralActivity Activity { get;set; }
   }
}

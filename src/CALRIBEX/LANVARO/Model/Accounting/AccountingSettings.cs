/*
 * Holds the one general activity that these settings point to, marked as persisted and required.
 */
using CALRIBEX.LANVARO.Model.Attribute;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.CRM;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    public class AccountingSettings
    {
        [PersistedState]
        [Required]
        public virtual GeneralActivity Activity { get; set; }
    }
}

/*
 * Invoicing details held on an activity: the legal name, the tax ID and two address lines. All
 * four are marked Required and persisted.
 */
using CALRIBEX.LANVARO.Model.Attribute;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    public class InvoicingSettings
    {
        [Required]
        [PersistedState]
        public virtual string LegalName { get; set; }
        
        [Required]
        [PersistedState]
        public virtual string TaxID { get; set; }

        [Required]
        [PersistedState]
        public virtual string AddressLine1 { get; set; }
        
        [Required]
        [PersistedState]
        public virtual string AddressLine2 { get; set; }
    }
}

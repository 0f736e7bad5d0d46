/*
 * Holds a vendor's identity card and tax registration details; each dependent field is available
 * only when its flag is true.
 */
namespace BrasaVia.VillaManager.Model.Accounting;

public class IdCardSettings
{
    [PersistedState]
    public virtual bool HasIDCard { get; set; }

    [PersistedState]
    [ConditionalAvailability("HasIDCard", true)]
    [Required]
    public virtual EntityImage IDCard { get; set; }
}

/// <summary>
/// Type decides which withholding rate WithholdingTax.GetRate returns for a creditor.
/// </summary>
public class TaxationSettings
{
    [PersistedState]
    public virtual bool HasTaxNumber { get; set; }

    [PersistedState]
    [ConditionalAvailability("HasTaxNumber", true)]
    public virtual TaxationMode Type { get; set; }

    [PersistedState]
    [ConditionalAvailability("HasTaxNumber", true)]
    public virtual EntityImage TaxNumberImage { get; set; }

    [PersistedState]
    [ConditionalAvailability("HasTaxNumber", true)]
    [Required]
    public virtual string TaxNumber { get; set; }

    [PersistedState]
    [ConditionalAvailability("HasTaxNumber", true)]
    [Required]
    public virtual string TaxableName { get; set; }
}

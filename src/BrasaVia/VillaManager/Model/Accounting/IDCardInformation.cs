/*
 * Records whether an ID card exists; the IDCard image is marked Required, with its availability
 * tied to HasIDCard being true.
 */
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Attribute;

namespace BrasaVia.VillaManager.Model.Accounting;

public class IDCardInformation
{
    [PersistedState]
    public virtual bool HasIDCard { get; set; }

    [PersistedState]
    [ConditionalAvailability(nameof(HasIDCard), true)]
    [Required]
    public virtual EntityImage IDCard { get; set; }
}

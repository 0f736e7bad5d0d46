/*
 * Holds the same booking fields as LedgerMutation except the ledger itself, and adds value
 * equality over them. Two instances with identical fields then count as one in hashed collections.
 */
namespace BrasaVia.VillaManager.Model.Accounting;

public class Mutation
{
    [PersistedState]
    [Availability(Availability.None)]
    [PropertyContext("currency")]
    [DefaultOutput]
    [FormatString("{0:C0}")]
    public virtual decimal Debit { get; set; }

    [PersistedState]
    [Availability(Availability.None)]
    [PropertyContext("currency")]
    [DefaultOutput]
    [FormatString("{0:C0}")]
    public virtual decimal Credit { get; set; }

    [PersistedState]
    [Availability(Availability.None)]
    [PropertyContext("datetime")]
    [FormatString("{0:d MMMM H:mm}")]
    [DefaultSortValue(Mode = OrderByMode.Descending)]
    [DefaultOutput]
    public virtual DateTime FiledDate { get; set; }

    [PersistedState]
    [Availability(Availability.None)]
    public virtual Journal Origin { get; set; }

    [PersistedState]
    [Availability(Availability.None)]
    public virtual Ledger OffsetAccount { get; set; }

    [PersistedState]
    [PropertyContext("multiline")]
    [Availability(Availability.None)]
    public virtual string Remarks { get; set; }

    /// <summary>
    /// Built from the same fields that Equals compares. OffsetAccount must be set or this throws.
    /// </summary>
    public override int GetHashCode()
    {
        // Origin is optional, so its ID joins the key only when set. Equals treats two missing
        // origins as equal, so two mutations without an origin can still match.
        if(Origin != null)
            return $"{FiledDate}|{Origin.ID}|{OffsetAccount.ID}|{Debit}|{Credit}|{Remarks}".GetHashCode();

        return $"{FiledDate}|{OffsetAccount.ID}|{Debit}|{Credit}|{Remarks}".GetHashCode();
    }

    /// <summary>
    /// Two mutations are equal when every field of the hash is equal, the date to the tick.
    /// </summary>
    public override bool Equals(object obj)
    {
        // OffsetAccount is read on both sides, so either instance without one fails here rather
        // than comparing unequal.
        return obj is Mutation other && other.FiledDate == FiledDate && Equals(other.Origin?.ID, Origin?.ID) && other.OffsetAccount.ID == OffsetAccount.ID && other.Debit == Debit && other.Credit == Credit && other.Remarks == Remarks;
    }

    /// <summary>
    /// Uses the same display rule as LedgerMutation: a positive credit shows CR, anything else
    /// shows DB with the debit, as currency without decimals.
    /// </summary>
    public override string ToString()
    {
        if (Credit > 0)
            return $"CR {Credit:C0}";

        return $"DB {Debit:C0}";
    }
}

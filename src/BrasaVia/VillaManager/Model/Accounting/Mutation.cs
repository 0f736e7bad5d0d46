namespace BrasaVia.VillaManager.Model.Accounting;

/// <summary>
/// Unpersisted counterpart of LedgerMutation with value-style equality built from its fields.
/// </summary>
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
    /// The hash doubles as identity for Equals, so every field listed here decides whether two
    /// mutations count as the same. OffsetAccount must be set or this throws.
    /// </summary>
    public override int GetHashCode()
    {
        // Origin joins the key only when present, so an unlinked mutation hashes on date, offset
        // account, amounts and remarks alone.
        if(Origin != null)
            return $"{FiledDate}|{Origin.ID}|{OffsetAccount.ID}|{Debit}|{Credit}|{Remarks}".GetHashCode();

        return $"{FiledDate}|{OffsetAccount.ID}|{Debit}|{Credit}|{Remarks}".GetHashCode();
    }

    /// <summary>
    /// Equality is hash equality: two different mutations whose strings happen to collide compare
    /// equal.
    /// </summary>
    public override bool Equals(object obj)
    {
        return obj is Mutation && (obj as Mutation).GetHashCode() == GetHashCode();
    }

    public override string ToString()
    {
        if (Credit > 0)
            return $"CR {Credit:C0}";

        return $"DB {Debit:C0}";
    }
}

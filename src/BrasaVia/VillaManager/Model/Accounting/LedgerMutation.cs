/*
 * Persisted record of one booked amount on a ledger, with its offset ledger, the journal it came
 * from, the filing date and remarks. The two static queries look records up by ledger or by
 * originating journal; Payment uses the journal query to list what it booked.
 */
namespace BrasaVia.VillaManager.Model.Accounting;

[PersistedPoco]
public class LedgerMutation : Poco
{
    public static IQueryable<LedgerMutation> GetMutations(Ledger ledger) =>
        PocoStore.Query<LedgerMutation>().Where(i => i.Ledger == ledger);

    public static IQueryable<LedgerMutation> GetMutations(Journal origin) =>
        PocoStore.Query<LedgerMutation>().Where(i => i.Origin == origin);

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
    [Required]
    public virtual Ledger Ledger { get; set; }

    [PersistedState]
    [Availability(Availability.None)]
    [Required]
    public virtual Ledger OffsetAccount { get; set; }

    [PersistedState]
    [PropertyContext("multiline")]
    [Availability(Availability.None)]
    public virtual string Remarks { get; set; }

    /// <summary>
    /// A positive credit is shown as CR; otherwise the debit is shown, so a record with both
    /// amounts zero reads as a zero debit.
    /// </summary>
    public override string ToString()
    {
        if (Credit > 0)
            return $"CR {Credit:C0}";

        return $"DB {Debit:C0}";
    }
}

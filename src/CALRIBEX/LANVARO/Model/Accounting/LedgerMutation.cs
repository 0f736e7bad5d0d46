/*
 * Records one ledger entry: a debit or credit amount, the filing time, the ledger and its offset
 * account, optional remarks and the journal that produced it. Entries are read back either per
 * ledger or per originating journal, oldest first. Payment.Mutations uses the journal query to
 * rebuild its list of transfers.
 */
using System;
using System.Linq;
using CALRIBEX.LANVARO.Model.Attribute;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    [PersistedPoco]
    public class LedgerMutation : Poco
    {
        [DefaultOutput]
        [PersistedState]
        [Availability(CALRIBEX.LANVARO.Model.Attribute.Availability.Never)]
        [PropertyContext("currency")]
        [FormatString("{0:C0}")]
        public virtual decimal Debit { get; set; }

        [DefaultOutput]
        [PersistedState]
        [Availability(CALRIBEX.LANVARO.Model.Attribute.Availability.Never)]
        [PropertyContext("currency")]
        [FormatString("{0:C0}")]
        public virtual decimal Credit { get; set; }

        [DefaultOutput]
        [PersistedState]
        [Availability(CALRIBEX.LANVARO.Model.Attribute.Availability.Never)]
        [PropertyContext("datetime")]
        [FormatString("{0:d MMMM H:mm}")]
        [DefaultSortValue(Mode = OrderByMode.Descending)]
        public virtual DateTime FiledDate { get; set; }

        [PersistedState]
        [Availability(CALRIBEX.LANVARO.Model.Attribute.Availability.Never)]
        public virtual Journal Origin { get; set; }

        [PersistedState]
        [Availability(CALRIBEX.LANVARO.Model.Attribute.Availability.Never)]
        [Required]
        public virtual Ledger Ledger { get; set; }

        [PersistedState]
        [Availability(CALRIBEX.LANVARO.Model.Attribute.Availability.Never)]
        [Required]
        public virtual Ledger OffsetAccount { get; set; }

        [PersistedState]
        [PropertyContext("multiline")]
        [Availability(CALRIBEX.LANVARO.Model.Attribute.Availability.Never)]
        public virtual String Remarks { get; set; }

        public override string ToString()
        {
            // A positive credit wins; otherwise the debit is shown, so credit 0 and debit 250
            // prints "DB" with the currency-formatted 250, and an entry with both at zero prints
            // as a zero debit.
            if (this.Credit > 0)
            {
                return String.Format("CR {0:C0}", this.Credit);
            }
            return String.Format("DB {0:C0}", this.Debit);
        }

        /// <summary>
        /// Orders ascending by FiledDate, independent of the descending default sort declared on
        /// that property; the query is deferred until enumerated.
        /// </summary>
        public static IQueryable<LedgerMutation> GetMutations(Ledger ledger)
        {
            return PocoStore.Query<LedgerMutation>().Where(i => i.Ledger == ledger).OrderBy(i => i.FiledDate);
        }

        /// <summary>
        /// Same ordering, filtered by the journal that produced each mutation; Payment.Mutations
        /// relies on this to list its transfers.
        /// </summary>
        public static IQueryable<LedgerMutation> GetMutations(Journal origin)
        {
            return PocoStore.Query<LedgerMutation>().Where(i => i.Origin == origin).OrderBy(i => i.FiledDate);
        }
    }
}

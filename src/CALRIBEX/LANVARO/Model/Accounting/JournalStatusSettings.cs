/*
 * Two settings classes. LiabilityExpense pairs a ledger, limited to liability ledgers, with an
 * amount. JournalStatusSettings records when a journal entry was received and completed, its
 * status, the chat message and bot it came from, and two flags.
 */
using CALRIBEX.LANVARO.Model.Attribute;
using System;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.CRM;
using CALRIBEX.LANVARO.Model.Telegram;
using CALRIBEX.LANVARO.Meta.Security.Filter.Accounting;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    public class LiabilityExpense
    {
        [PersistedState]
        [Filter( typeof(LiabilityLedgers) )]
        [DefaultOutput]
        public virtual Ledger Liability
        {
            get;
            set;
        }

        [PersistedState]
        [DefaultOutput]
        [PropertyContext("currency")]
        [FormatString( "{0:C0}" )]
        public virtual decimal Amount
        {
            get;
            set;
        }

        public override string ToString()
        {
            // A null Liability formats as empty text after "for".
            return string.Format("{0:C0} for {1}", Amount, Liability);
        }
    }

    public class JournalStatusSettings
    {
        /// <summary>
        /// Lists sort on this date descending, so the newest entries come first.
        /// </summary>
        [PersistedState]
        [PropertyContext( "datetime" )]
        [DefaultSortValue( Mode = OrderByMode.Descending )]
        [FormatString( "{0:d MMM yyyy HH:mm}" )]
        [DefaultOutput]
        public virtual DateTime? ReceivedDate
        {
            get;
            set;
        }

        [PersistedState]
        [PropertyContext("datetime")]
        [FormatString("{0:d MMM yyyy HH:mm}")]
        [Availability( Availability.View )]
        public virtual DateTime? CompletedDate
        {
            get;
            set;
        }

        [PersistedState]
        [Availability( Availability.View )]
        public virtual JournalStatus Status
        {
            get;
            set;
        }

        [PersistedState]
        [Availability( Availability.Hidden )]
        public virtual bool IsInternalProcessing
        {
            get;
            set;
        }

        /// <summary>
        /// Set by the chat intake as "messageId@channelId".
        /// </summary>
        [PersistedState]
        [Availability( Availability.Hidden )]
        public virtual string MessageID
        {
            get;
            set;
        }

        /// <summary>
        /// The bot that received the entry, looked up by name at intake.
        /// </summary>
        [PersistedState]
        [Availability( Availability.Hidden )]
        public virtual Telegram.Bot ReceivedBy
        {
            get;
            set;
        }

        [PersistedState]
        public virtual bool IsSetup { get; set; }
    }  
}

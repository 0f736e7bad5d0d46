/*
 * An abstract base for accounting journals. Each journal is bound to an activity and carries a
 * status record, an optional invoice image and a generated mutation ID. OnCreating fills in a
 * missing status and received date, and then assigns the ID before base creation runs. Declining
 * and deleting both take the journal off the ledger first; Decline then marks it declined and
 * saves it. GetStatus maps the stored status to a severity and label. GetBookDate prefers the
 * completion date.
 */
using System;
using System.Linq;
using CALRIBEX.LANVARO.Model.Attribute;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    [PersistedEntity()]
    public abstract class Journal : Entity, IStatusContainer
    {
        [PersistedState]
        [Availability(Attribute.Availability.ForInsert)]
        [Searchable()]
        public virtual string MutationID { get; set; }

        [PersistedState()]
        public virtual EntityImage Invoice { get; set; }

        /// <summary>
        /// Uses the completion date when the status has one. Otherwise it returns the current UTC
        /// time, so an uncompleted journal gets a different book date on each call.
        /// </summary>
        protected internal virtual DateTime GetBookDate()
        {
            if (Status != null)
                if (Status.CompletedDate != null)
                    return Status.CompletedDate.Value;

            return DateTime.UtcNow;
        }

        [PersistedState()]
        [Required()]
        [DefaultOutput()]
        [Searchable()]
        [QuickFilter()]
        public virtual GeneralActivity Activity { get; set; }

        private String GenerateID()
        {
            // Counts the other journals created on the same calendar day up to this journal's
            // creation time, then adds one. With two earlier journals that day, num is 3.
            var num = EntityStore.Query<Journal>().Where(i => i != this && i.CreatedDate.Date >= this.CreatedDate.Date && i.CreatedDate <= this.CreatedDate).Count() + 1;

            // Pads to two digits, so num 3 gives "M-ZDG-yyyyMMdd-03". From 10 on there is no
            // padding, and past 99 the suffix grows to three digits.
            if (num < 10)
                return String.Format("M-ZDG-{0:yyyyMMdd}-0{1}", CreatedDate, num);

            return String.Format("M-ZDG-{0:yyyyMMdd}-{1}", CreatedDate, num);
        }

        [ModelMethod(GroupName = "Approval", ConfirmMessage = "Are you sure you with to decline this expense?")]
        public virtual void Decline(string reason)
        {
            // The journal leaves the ledger before its status changes, and the change is then
            // saved.
            Ledger.RemoveFromLedger(this);
            this.Status.Status = JournalStatus.Declined;
            EntityHelper.Save(this);
        }

        public virtual EntityStatus GetStatus()
        {
            // A journal without a status record, as before OnCreating has run, reports "new".
            if (Status == null)
                return new EntityStatus("new");

            switch (Status.Status)
            {
                case JournalStatus.Open:
                    return new EntityStatus(EntityStatus.StatusSeverity.Low, "open");
                case JournalStatus.Finalized:
                    return new EntityStatus(EntityStatus.StatusSeverity.Medium, "finalized");
                case JournalStatus.Declined:
                    return new EntityStatus(EntityStatus.StatusSeverity.CriticalPath, "declined");
                case JournalStatus.Processing:
                    return new EntityStatus(EntityStatus.StatusSeverity.High, "processing");
                default:
                    // Any status value other than the four handled here throws.
                    throw new Exception("Unknown status");
            }
        }

        [PersistedState()]
        [InsertPath]
        public virtual JournalStatusSettings Status { get; set; }

        [PersistedState()]
        [PropertyContext("multiline")]
        [Searchable()]
        public virtual string Description { get; set; }

        protected override void OnBeforeDelete()
        {
            Ledger.RemoveFromLedger(this);
        }

        public override void OnCreating()
        {
            // Creates the status record so that GetStatus, GetBookDate and Decline have one to
            // read.
            if (this.Status == null)
                this.Status = new JournalStatusSettings();

            if (this.Status.ReceivedDate == null)
                this.Status.ReceivedDate = DateTime.UtcNow;

            // GenerateID reads CreatedDate, so the ID depends on that value being set when this
            // runs.
            this.MutationID = GenerateID();

            base.OnCreating();
        }
    }
}

/*
 * A recurring payment stored on an activity that becomes an expense on a set day of the month.
 * EnsureScheduled returns early when the activity is archived, the payment is disabled, today is
 * the wrong day or an expense was already made today. Otherwise Schedule builds an expense with
 * one category line, attaches a rendered receipt as its invoice, records LastScheduledDate and
 * saves the expense. The owning activity's save stores the new date.
 */
using System;
using CALRIBEX.LANVARO.Model.Attribute;
using Application = CALRIBEX.LANVARO.Application;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Meta.Module;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    [PersistedPoco()]
    public class ScheduledPayment : Poco
    {
        public override string ToString()
        {
            return String.Format("{0:C0} to {1} for {2}", Amount, Creditor, Category);
        }

        [PersistedState]
        [DefaultOutput]
        public virtual bool Enabled { get; set; }

        [PersistedState]
        public virtual string Description { get; set; }

        [PersistedState]
        [DefaultOutput]
        [PropertyContext("currency")]
        [FormatString("{0:C0}")]
        public virtual decimal Amount { get; set; }

        [PersistedState]
        [DefaultOutput]
        public virtual JournalCategory Category { get; set; }

        [PersistedState]
        [DefaultOutput]
        public virtual ICreditor Creditor { get; set; }

        [PersistedState]
        public virtual int DayOfMonth { get; set; }

        [PersistedState]
        [Availability(Attribute.Availability.ForInsert)]
        [PropertyContext("datetime")]
        public virtual DateTime? LastScheduledDate { get; set; }

        public virtual void EnsureScheduled(GeneralActivity activity)
        {
            if (activity.IsArchived())
                return;

            if (!Enabled)
                return;

            var today = CALRIBEX.LANVARO.Application.Current.LocalDateTime;

            // DayOfMonth is compared with the local calendar day. A value of 31 matches only in
            // months that have 31 days, and 0 never matches.
            if (today.Day != DayOfMonth)
                return;

            // Stops a second expense on the same day: LastScheduledDate is stored in the
            // application's local time and compared with today's local date.
            if (LastScheduledDate.HasValue && LastScheduledDate.Value.Date == today.Date)
                return;

            Schedule(activity);
        }

        public virtual void Schedule(GeneralActivity activity)
        {
            var newExpense = new Expense();

            newExpense.Description = Description;
            newExpense.Creditor = Creditor;
            newExpense.Activity = activity;

            // The line is added before the receipt is rendered, so the receipt is rendered from an
            // expense that already holds the category and amount.
            newExpense.AddExpense(Category, Amount);

            // The true argument is passed to ResolveModule, and RenderReceipt is then called on
            // the result without a null check.
            var accountingModule = CALRIBEX.LANVARO.Application.Current.ResolveModule<AccountingModule>(true);

            var invoice = accountingModule.RenderReceipt(newExpense);

            if (invoice != null)
            {
                newExpense.Invoice = new EntityImage();
                newExpense.Invoice.Filename = invoice.Name;
                EntityHelper.Save(newExpense.Invoice);
                newExpense.Invoice.Write(invoice.Content);
            }

            // The date is set on this payment, but the payment is not saved here; it is stored
            // when the caller saves the activity.
            LastScheduledDate = CALRIBEX.LANVARO.Application.Current.LocalDateTime;
            EntityHelper.Save(newExpense);
        }
    }
}

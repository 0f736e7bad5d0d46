/*
 * A persisted accounting activity that ties an organisational unit, a category set, applied taxes,
 * invoicing and expense settings to its own payments and expenses. GetDefault returns the
 * non-archived activity whose unit is the default one. EnsurePaymentsScheduled hands the activity
 * to each of its scheduled payments, so each can create today's expense, and then saves the
 * activity once. Payments and Expenses are not stored; they are queries that look up journals
 * pointing back at this activity. GetStatus reports archived first, then default, then active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALRIBEX.LANVARO.Model.Attribute;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    [Artwork("accounting", "activity")]
    [SettingsItem("Accounting", "Activities")]
    [PersistedEntity()]
    public class GeneralActivity : Entity, IActivity, IRevenueContainer, IEntity, IExpenseContainer, IArchivableEntity, IStatusContainer
    {
        public static GeneralActivity GetDefault()
        {
            // SingleOrDefault gives null when no activity matches and throws when more than one
            // non-archived activity belongs to a default unit.
            return EntityStore.Query<GeneralActivity>().Where(i => !i.Archived && i.OrganisationalUnit.IsDefault).SingleOrDefault();
        }

        public virtual void EnsurePaymentsScheduled()
        {
            // A null set means there is nothing to schedule, and the activity is not saved.
            if (this.ScheduledPayments != null)
            {
                foreach (var payment in ScheduledPayments)
                    payment.EnsureScheduled(this);

                // The single save comes after the loop so that the LastScheduledDate values set on
                // each payment by Schedule are stored together with the activity.
                EntityHelper.Save(this, false);
            }
        }

        [PersistedState]
        [Availability(Attribute.Availability.ForAll)]
        public virtual bool Archived { get; set; }

        [PersistedState]
        [InsertPath()]
        public virtual ActivityRateSettings RateSettings { get; set; }

        [PersistedState]
        [InsertPath()]
        public virtual OrganisationalUnit OrganisationalUnit { get; set; }

        [PersistedState]
        [Required]
        [Searchable]
        [DefaultSortValue()]
        public virtual string Name { get; set; }

        [PersistedState]
        [Required]
        public virtual JournalCategorySet CategorySet { get; set; }

        [InsertPath]
        [PersistedState()]
        public virtual ExpenseManagementSettings ExpenseManagement { get; set; }

        [PersistedState]
        public virtual ISet<ScheduledPayment> ScheduledPayments { get; set; }

        [PersistedState()]
        public virtual IList<TaxRate> AppliedTaxes { get; set; }

        [PersistedState()]
        public virtual InvoicingSettings Invoicing { get; set; }

        /// <summary>
        /// Runs a new query each time it is enumerated; nothing is cached on the entity.
        /// </summary>
        public virtual IQueryable<Payment> Payments => EntityStore.Query<Payment>().Where(i => i.Activity == this);
        
        public virtual IQueryable<Expense> Expenses => EntityStore.Query<Expense>().Where(i => i.Activity == this);

        public override string ToString()
        {
            return this.Name;
        }

        public virtual void Archive()
        {
            this.Archived = true;
        }

        public virtual bool IsArchived()
        {
            return this.Archived;
        }

        public virtual EntityStatus GetStatus()
        {
            // The archived check comes first, so an archived activity in the default unit reports
            // "archived", not "default".
            if (IsArchived())
                return new EntityStatus(EntityStatus.StatusSeverity.Medium, "archived");

            // The null check lets an activity without a unit fall through to "active".
            if (OrganisationalUnit != null && OrganisationalUnit.IsDefault)
                return new EntityStatus(EntityStatus.StatusSeverity.Low, "default");

            return new EntityStatus(EntityStatus.StatusSeverity.Low, "active");
        }

        /// <summary>
        /// Empty when no taxes are set.
        /// </summary>
        public virtual IEnumerable<TaxRate> GetAppliedTaxes()
        {
            return this.AppliedTaxes ?? Enumerable.Empty<TaxRate>();
        }
    }

    public class ExpenseManagementSettings
    {
        [PersistedState]
        public virtual CALRIBEX.LANVARO.Model.Telegram.Bot VirtualAssistant { get; set; }
    }
}

/*
 * A persisted category used to classify lines of expenses and payments. Its settings decide
 * whether it is bookable, and a set of other-cost entries each pairs a percentage with an expense
 * ledger and a liability offset ledger. GetByName finds a category by exact name. Expenses and
 * Payments query the journals that have at least one line in this category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALRIBEX.LANVARO.Model.Attribute;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Meta.Security.Filter.Accounting;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    [Artwork("accounting", "category")]
    [SettingsItem("Accounting", "Category")]
    [PersistedEntity()]
    public class JournalCategory : Entity, IStatusContainer
    {
        public static JournalCategory GetByName(String name)
        {
            // Single throws when no category has the name and when several share it.
            return EntityStore.Query<JournalCategory>().Where(i => i.Name == name).Single();
        }

        [Required()]
        [PersistedState()]
        [Searchable()]
        [DefaultSortValue()]
        public virtual string Name { get; set; }

        [PersistedState()]
        [PropertyContext("multiline")]
        public virtual string Description { get; set; }

        [PersistedState()]
        [InsertPath()]
        public virtual JournalCategorySettings Settings { get; set; }

        [PersistedState()]
        [InsertPath()]
        public virtual ISet<JournalCategoryOtherCosts> OtherCosts { get; set; }

        /// <summary>
        /// Matches an expense when any of its lines uses this category, so an expense with several
        /// such lines is still one result.
        /// </summary>
        public virtual IQueryable<Expense> Expenses => EntityStore.Query<Expense>().Where(i => i.Expenses.Any(j => j.Category == this));
        public virtual IQueryable<Payment> Payments => EntityStore.Query<Payment>().Where(i => i.Payments.Any(j => j.Category == this));

        public override string ToString()
        {
            return this.Name;
        }

        public virtual EntityStatus GetStatus()
        {
            // Missing settings count the same as the bookable flag being off.
            if (this.Settings == null || !this.Settings.IsBookable)
                return new EntityStatus(EntityStatus.StatusSeverity.Medium, "not bookable");

            return new EntityStatus("bookable");
        }
    }

    public class JournalCategoryOtherCosts
    {
        [PersistedState()]
        [DefaultOutput()]
        [FormatString("{0:N2}%")]
        public virtual decimal Percentage { get; set; }

        [DefaultOutput()]
        [PersistedState()]
        [Filter(typeof(ExpenseLedgers))]
        public virtual Ledger Ledger { get; set; }

        [PersistedState()]
        [Filter(typeof(LiabilityLedgers))]
        public virtual Ledger OffsetAccount { get; set; }
    }
}

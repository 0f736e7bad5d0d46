/*
 * A named, persisted grouping of journal categories that an activity refers to through its
 * CategorySet. It keeps one set of expense categories and one of income categories, and each
 * choice is narrowed by its own filter type. ToString returns the name, which is also the
 * searchable default sort value.
 */
using System.Collections.Generic;
using CALRIBEX.LANVARO.Model.Attribute;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Meta.Security.Filter.Accounting;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    [Artwork("accounting", "category")]
    [SettingsItem("Accounting", "CategorySets")]
    [PersistedEntity()]
    public class JournalCategorySet : Entity
    {
        [PersistedState()]
        [Required()]
        [Searchable()]
        [DefaultSortValue()]
        public virtual string Name { get; set; }

        public override string ToString()
        {
            return this.Name;
        }

        [PersistedState()]
        [Filter(typeof(ExpenseJournalCategories))]
        public virtual ISet<JournalCategory> ExpenseCategories { get; set; }

        [PersistedState()]
        [Filter(typeof(IncomeJournalCategories))]
        public virtual ISet<JournalCategory> IncomeCategories { get; set; }
    }
}

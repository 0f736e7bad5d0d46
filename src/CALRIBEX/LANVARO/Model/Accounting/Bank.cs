/*
 * Persisted bank entity. Its required name is searchable and serves as the default sort key, next
 * to an optional multiline description.
 */
using CALRIBEX.LANVARO.Model.Attribute;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.CRM;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    [PersistedEntity]
    public class Bank : Entity
    {
        [PersistedState]
        [Required]
        [Searchable]
        [DefaultSortValue]
        public virtual string Name { get; set; }

        [PersistedState]
        [PropertyContext("multiline")]
        public virtual string Description { get; set; }

        public override string ToString()
        {
            // Returns null when Name is unset.
            return Name;
        }
    }
}

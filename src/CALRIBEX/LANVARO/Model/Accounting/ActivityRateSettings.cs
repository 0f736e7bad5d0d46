/*
 * Rate settings for an activity. HasRate switches on the fee, the destination activity and both
 * journal categories. While it is true, each of these is persisted and required.
 */
using CALRIBEX.LANVARO.Model.Attribute;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.CRM;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    public class ActivityRateSettings
    {
        [PersistedState]
        public virtual bool HasRate { get; set; } = false;

        [ConditionalAvailability( "HasRate", true )]
        [PersistedState]
        [Required]
        public virtual decimal Fee { get; set; } = 0;

        [ConditionalAvailability( "HasRate", true )]
        [PersistedState]
        [Required]
        public virtual GeneralActivity Destination { get; set; }

        [ConditionalAvailability( "HasRate", true )]
        [PersistedState]
        [Required]
        public virtual JournalCategory Category { get; set; }

        [ConditionalAvailability("HasRate", true)]
        [PersistedState]
        [Required]
        public virtual JournalCategory PayoutCategory { get; set; }
    }
}

/*
 * Holds whether an ID card is on file and its image; the image is tied by attribute to HasIDCard
 * being true and marked required.
 */
using CALRIBEX.LANVARO.Model.Attribute;
using System;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    public class IDCardInformation
    {
        [PersistedState]
        public virtual Boolean HasIDCard { get; set; }

        [PersistedState]
        [ConditionalAvailability("HasIDCard", true)]
        [Required]
        public virtual CALRIBEX.LANVARO.Model.CRM.EntityImage IDCard { get; set; }
    }
}

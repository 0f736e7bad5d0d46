// Stand-in for the platform's CRM module: an organisation, which the accounting module sees as a
// creditor and a debitor.
using System.Linq;
using CALRIBEX.LANVARO.Model.Accounting;

namespace CALRIBEX.LANVARO.Model.CRM
{
    public class Organisation : Entity, IOrganisation
    {
        public virtual string Name { get; set; }

        public virtual string ContactPerson { get; set; }

        public virtual BankInformation BankInformation { get; set; }

        public virtual TaxationSettings TaxationSettings { get; set; }

        public virtual IDCardInformation IDCard { get; set; }

        public virtual ContactDetails ContactDetails { get; set; }

        /// <summary>
        /// An organisation is our own when an organisational unit of an activity belongs to it.
        /// </summary>
        public virtual bool IsOwnOrganisation()
        {
            return EntityStore.Query<GeneralActivity>().Any(i => i.OrganisationalUnit.Organisation == this);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}

/*
 * A transfer summary: the filed date, the source and target ledgers, and the amount, with no
 * PersistedState attributes. ToString shows the amount as currency with no decimals, followed by
 * the target ledger, so 1500 to ledger X reads "$1,500 to X" under en-US.
 */
using System;
using CALRIBEX.LANVARO.Model.Attribute;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    public class TransationInformation : Component
    {
        [DefaultOutput]
        [FormatString("{0:d MMMM H:mm}")]
        public virtual DateTime FiledDate { get; set; }

        [DefaultOutput]
        public virtual Ledger From { get; set; }

        [DefaultOutput]
        public virtual Ledger To { get; set; }

        [FormatString("{0:C0}")]
        [DefaultOutput]
        public virtual decimal Amount { get; set; }

        public override string ToString()
        {
            return String.Format("{0:C0} to {1}", this.Amount, this.To);
        }
    }
}

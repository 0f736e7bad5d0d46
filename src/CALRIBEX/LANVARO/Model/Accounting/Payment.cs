/*
 * Models an incoming payment as a journal of items, each with a category and received and gross
 * amounts, and moves it through statuses. Process books every item between the unit's sales ledger
 * and accounts receivable and marks the payment Processing. Approve then either moves the whole
 * received amount from that earlier ledger to the chosen one, or books each item directly when not
 * processing, and finalizes. Refile removes the ledger entries and reopens the payment. Totals,
 * category and transfer history are derived from Payments and the stored ledger mutations.
 */
using CALRIBEX.LANVARO.Meta.Module;
using CALRIBEX.LANVARO.Model.Attribute;
using CALRIBEX.LANVARO.Model.CRM;
using CALRIBEX.LANVARO.Model.Telegram;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    [PersistedEntity]
    [ModuleItem("Accounting", "Income")]
    [GlobalSearch]
    [Artwork("accounting", "income")]
    public class Payment : Journal, IUrlContainer
    {
        public virtual Boolean CanPay()
        {
            // True only for open or processing status; a payment without a status record cannot be
            // paid.
            return this.Status != null && (this.Status.Status == JournalStatus.Processing || this.Status.Status == JournalStatus.Open);
        }

        public virtual Boolean IsPayed()
        {
            // Finalized is set by SetAsComplete, which is the last step of Approve.
            return this.Status != null && this.Status.Status == JournalStatus.Finalized;
        }

        [ModelMethod(GroupName = "Approval", ConfirmMessage = "Are you sure you with to decline this expense?")]
        public override void Decline(String reason)
        {
            // Items are cleared before the base decline, so a declined payment reports 0 for
            // ReceivedAmount and GrossAmount.
            this.Payments.Clear();
            base.Decline(reason);
        }

        public override EntityStatus GetStatus()
        {
            // A processing payment whose sale collects payment shows as collecting; every other
            // case uses the journal's own status.
            if (this.Status != null && this.Status.Status == JournalStatus.Processing && this.For != null && this.For.IsPaymentCollect())
            {
                return new EntityStatus(EntityStatus.StatusSeverity.Information, "collecting");
            }
            return base.GetStatus();
        }

        public static IQueryable<Payment> GetPayments()
        {
            // Only finalized and processing payments count; open and declined ones are excluded
            // from every overload built on this query.
            return EntityStore.Query<Payment>().Where(i => i.Status.Status == JournalStatus.Finalized || i.Status.Status == JournalStatus.Processing);
        }

        public static IQueryable<Payment> GetPayments(DateTime start, DateTime end)
        {
            // Start is inclusive and end exclusive, both cut to midnight: start on day 1 at 14:00
            // and end on day 5 at 09:00 select receipts from day 1 00:00 up to but not including
            // day 5 00:00.
            return GetPayments().Where(i => i.Status.ReceivedDate >= start.Date && i.Status.ReceivedDate < end.Date);
        }

        public static IQueryable<Payment> GetPayments(IDebitor organisation, DateTime start, DateTime end)
        {
            // Narrows the window to payments whose activity's organisational unit has the given
            // organisation, compared with ==.
            return GetPayments(start, end).Where(i => i.Activity.OrganisationalUnit.Organisation == organisation);
        }

        public static IQueryable<Payment> GetPayments(GeneralActivity owner, DateTime start, DateTime end)
        {
            // Compares only the date part of ReceivedDate, with the same inclusive start and
            // exclusive end as the window above.
            return GetPayments().Where(i => i.Activity == owner && i.Status.ReceivedDate.Value.Date >= start.Date && i.Status.ReceivedDate.Value.Date < end.Date);
        }

        [PersistedState]
        public virtual ISale For { get; set; }

        [PersistedState]
        [DefaultOutput]
        public virtual IDebitor Debitor { get; set; }

        /// <summary>
        /// The items of this payment; ReceivedAmount, GrossAmount, Category and ApproveInternal all
        /// work over this set, and Decline empties it.
        /// </summary>
        [PersistedState]
        public virtual ISet<PaymentJournalItem> Payments { get; set; }

        [PropertyContext("currency")]
        [FormatString("{0:C0}")]
        public virtual Decimal ReceivedAmount
        {
            get
            {
                // A missing set counts as zero rather than failing.
                if (this.Payments != null)
                {
                    return this.Payments.Sum(i => i.ReceivedAmount);
                }
                return 0;
            }
        }

        [PropertyContext("currency")]
        [FormatString("{0:C0}")]
        public virtual Decimal GrossAmount
        {
            get
            {
                if (this.Payments != null)
                {
                    return this.Payments.Sum(i => i.GrossAmount);
                }
                return 0;
            }
        }

        /// <summary>
        /// Ledger the money was last booked into: set by ApproveInternal, read by Approve as the
        /// source when moving a processing payment, and cleared by Refile.
        /// </summary>
        [PersistedState]
        [Availability(CALRIBEX.LANVARO.Model.Attribute.Availability.Never)]
        public virtual Ledger ReceivedBy { get; set; }

        public virtual String Category
        {
            get
            {
                // One item gives its category name; two or more give "Multiple" even when they
                // share a category.
                if (this.Payments == null || this.Payments.Count == 0)
                {
                    return "None";
                }
                if (this.Payments.Count == 1)
                {
                    return this.Payments.First().Category.Name;
                }
                return "Multiple";
            }
        }

        public virtual IEnumerable<TransationInformation> Mutations
        {
            get
            {
                var mutations = new List<TransationInformation>();
                // An unsaved payment yields an empty list without querying the store.
                if (this.IsSaved)
                {
                    // Only mutations with zero credit are read, so Amount below is always the
                    // debit, or 0 when the debit is 0 too.
                    foreach (var mutation in LedgerMutation.GetMutations(this).Where(i => i.Credit == 0))
                    {
                        var transfer = new TransationInformation();
                        transfer.FiledDate = mutation.FiledDate;
                        // Direction follows the asset side: when the mutation's ledger is an
                        // asset, money flows from the offset account into it; otherwise from the
                        // ledger to the offset account.
                        if (mutation.Ledger.Type.IsAsset)
                        {
                            transfer.From = mutation.OffsetAccount;
                            transfer.To = mutation.Ledger;
                        }
                        else
                        {
                            transfer.From = mutation.Ledger;
                            transfer.To = mutation.OffsetAccount;
                        }
                        transfer.Amount = mutation.Debit > 0 ? mutation.Debit : mutation.Credit;
                        mutations.Add(transfer);
                    }
                }
                return mutations;
            }
        }

        [ModelMethod(GroupName = "Approval", ConfirmMessage = "Are you sure you want to clear all mutations and re file this expense?")]
        public virtual void Refile()
        {
            // Ledger entries go first; then status returns to Open and ReceivedBy is cleared, so
            // the next Approve books every item again through ApproveInternal.
            Ledger.RemoveFromLedger(this);

            this.Status.Status = JournalStatus.Open;
            this.ReceivedBy = null;
            EntityHelper.Save(this, false);
        }

        public virtual void Process()
        {
            // Books each item between the sales ledger and accounts receivable and needs Activity
            // and its OrganisationalUnit set. Status is set afterwards because ApproveInternal
            // creates the status record when it is missing.
            this.ApproveInternal(this.Activity.OrganisationalUnit.SalesLedger, this.Activity.OrganisationalUnit.AccountsReceivable);
            this.Status.Status = JournalStatus.Processing;

            EntityHelper.Save(this);
        }

        private void SetAsComplete()
        {
            this.Status.Status = JournalStatus.Finalized;
            // CompletedDate and the sale callback happen only on the first completion, so
            // finalizing again does not notify the sale twice.
            if (!this.Status.CompletedDate.HasValue)
            {
                this.Status.CompletedDate = DateTime.UtcNow;
                if (this.For != null)
                {
                    this.For.OnPaymentCompleted(this);
                }
            }
            EntityHelper.Save(this);
        }

        [ModelMethod(GroupName = "Approval")]
        public virtual void Approve([Filter(typeof(CALRIBEX.LANVARO.Meta.Security.Filter.Accounting.ApprovingPaymentLedgers)), Required] Ledger receivedBy)
        {
            // A finalized payment has been booked already; approving it again would book it twice.
            if (this.Status != null && this.Status.Status == JournalStatus.Finalized)
            {
                throw new ModelException("This payment has already been approved.");
            }
            // A processing payment was booked into accounts receivable by Process, which is its
            // ReceivedBy, so one entry moves the total ReceivedAmount from that ledger to the
            // chosen one. Otherwise each item is booked directly from the sales ledger.
            if (this.Status != null && this.Status.Status == JournalStatus.Processing)
            {
                Ledger.Book(this, ReceivedBy, receivedBy, this.GetBookDate(), this.ReceivedAmount, this.Description);
            }
            else
            {
                this.ApproveInternal(this.Activity.OrganisationalUnit.SalesLedger, receivedBy);
            }
            this.SetAsComplete();
            EntityHelper.Save(this);
        }

        /// <summary>
        /// Books each item separately and applies the category's income tax rule to the gross
        /// amount. Tax is skipped when the receiving ledger's settings are hidden; a ledger
        /// without settings counts as not hidden.
        /// </summary>
        private void ApproveInternal(Ledger ledger, Ledger receivedBy)
        {
            foreach (var item in this.Payments)
            {
                Ledger.Book(this, ledger, receivedBy, this.GetBookDate(), item.ReceivedAmount, this.Description);
                // An item with received 100 and gross 110 books 100 and hands 110 to the
                // category's income tax rule.
                if (item.Category.Settings != null && (receivedBy.Settings == null || !receivedBy.Settings.IsHidden) && item.Category.Settings.IncomeTaxRule != null)
                {
                    item.Category.Settings.IncomeTaxRule.Apply(this, item.GrossAmount, this.Description);
                }
            }
            // Creating the status here lets Process and Approve set it right after this call.
            if (this.Status == null)
            {
                this.Status = new JournalStatusSettings();
            }
            this.ReceivedBy = receivedBy;
        }

        public override string ToString()
        {
            if (this.Status != null && this.Status.Status == JournalStatus.Declined)
            {
                return "Declined Payment";
            }
            // Items of 40 and 60 in one category print the currency-formatted 100, then "on" and
            // that category name.
            if (this.Payments != null && this.Payments.Count > 0)
            {
                var amount = this.Payments.Sum(i => i.ReceivedAmount);

                return String.Format("{0:C0} on {1}", amount, this.Category);
            }
            return "New Payment";
        }

        private String GetDefaultPaymentStatusLink(String host)
        {
            // An empty or missing base URL means no link; otherwise a slash is ensured before the
            // ID, so a base ending in "pay" and ID 42 give "pay/42".
            var baseUrl = Application.Current.ResolveModule<AccountingModule>(true).GetPaymentPageBaseUrl();
            if (String.IsNullOrEmpty(baseUrl))
            {
                return null;
            }

            if (!baseUrl.EndsWith("/"))
            {
                baseUrl += "/";
            }
            return String.Format("{0}{1}", baseUrl, this.ID);
        }

        public virtual String GetUrl(String host)
        {
            // Only sales that collect payment get a link: an online sale supplies its own URL, any
            // other sale uses the module's payment page, and null means none.
            if (this.For != null && this.For.IsPaymentCollect())
            {
                if (this.For is IOnlineSale)
                {
                    return (this.For as IOnlineSale).GetPaymentUrl(host);
                }
                return this.GetDefaultPaymentStatusLink(host);
            }
            return null;
        }

    }
}

/*
 * Models an income journal made of categorised received amounts. These are booked against the
 * owning activity's sales ledger and a chosen receiving ledger, and income taxes are optionally
 * booked per item. Approve and ApproveAsRevenue book and finalize in one step. Process books and
 * leaves the payment in processing, after which Finalize moves the whole received amount to
 * another ledger. Refile removes the bookings and reopens the payment. The static queries return
 * finalized payments only, optionally narrowed by received-date window, organisation or owner.
 */
namespace BrasaVia.VillaManager.Model.Accounting;

[PersistedEntity]
[ModuleItem("Accounting", "Income")]
[GlobalSearch]
[Artwork("income")]
public class Payment : Journal
{
    public static IQueryable<Payment> GetPayments() =>
        EntityStore.Query<Payment>().Where(i => i.Status.Status == JournalStatus.Finalized);

    /// <summary>
    /// The window runs from midnight of start up to but excluding midnight of end. For example, a
    /// start at 15:00 on day 1 and an end at 10:00 on day 31 cover days 1 to 30, so day 31 is left
    /// out.
    /// </summary>
    public static IQueryable<Payment> GetPayments(DateTime start, DateTime end) =>
        GetPayments().Where(i => i.Status.ReceivedDate >= start.Date && i.Status.ReceivedDate < end.Date);

    /// <summary>
    /// Matches the organisation through the owner's organisational unit, not through the Debitor
    /// property.
    /// </summary>
    public static IQueryable<Payment> GetPayments(IDebitor organisation, DateTime start, DateTime end) =>
        GetPayments(start, end).Where(i => i.Owner.OrganisationalUnit.Organisation == organisation);

    /// <summary>
    /// Applies the same midnight-to-midnight window, written inline on top of the finalized filter.
    /// </summary>
    public static IQueryable<Payment> GetPayments(GeneralActivity owner, DateTime start, DateTime end) =>
        GetPayments().Where(i => i.Owner == owner && i.Status.ReceivedDate >= start.Date && i.Status.ReceivedDate < end.Date);

    [ModelMethod(GroupName = "Invoice")]
    [ModelMethodBinaryResponse("invoice.pdf")]
    public virtual byte[] GenerateInvoice()
    {
        return null;
    }

    [PersistedState]
    [Required]
    [DefaultOutput]
    [Searchable]
    public virtual GeneralActivity Owner { get; set; }

    [PersistedState]
    public virtual ISale For { get; set; }

    [PersistedState]
    [DefaultOutput]
    public virtual IDebitor Debitor { get; set; }

    /// <summary>
    /// Lists only debit records that have this payment as origin; an unsaved payment yields an
    /// empty list.
    /// </summary>
    [InsertPath]
    public virtual IEnumerable<TransationInformation> Mutations
    {
        get
        {
            List<TransationInformation> result = new List<TransationInformation>();

            if(IsSaved)
            {
                foreach(var received in LedgerMutation.GetMutations(this).Where(i => i.Credit == 0))
                {
                    TransationInformation ti = new TransationInformation();

                    if(received.OffsetAccount.Type.IsLiability)
                    {
                        ti.To = received.OffsetAccount;
                    }
                    else
                    {
                        ti.To = received.OffsetAccount;
                    }

                    ti.Amount = received.Debit;

                    result.Add(ti);
                }
            }

            return result;
        }
    }

    [PersistedState]
    public virtual ISet<PaymentJournalItem> Payments { get; set; }

    [PropertyContext("currency")]
    [FormatString("{0:C0}")]
    public virtual decimal ReceivedAmount => 
        Payments != null ?
        Payments.Sum(i => i.ReceivedAmount) : 0;

    [PropertyContext("currency")]
    [FormatString("{0:C0}")]
    public virtual decimal GrossAmount => 
        Payments != null ?
        Payments.Sum(i => i.GrossAmount) : 0;

    [PersistedState]
    [Availability(Availability.None)]
    public virtual Ledger ReceivedBy { get; set; }

    [DefaultOutput]
    public virtual string Category
    {
        get
        {
            // Summarises the items' categories: no items gives None, one item gives its category
            // name, two or more give Multiple.
            if (Payments == null || Payments.Count == 0)
                return "None";

            if (Payments.Count == 1)
                return Payments.First().Category.Name;

            return "Multiple";
        }
    }

    [ModelMethod(GroupName="Approval", ConfirmMessage = "Are you sure you want to clear all mutations and re file this expense?")]
    public virtual void Refile()
    {
        Ledger.RemoveFromLedger(this);

        Status.Status = JournalStatus.Open;
        ReceivedBy = null;

        this.Save(false);
    }

    /// <summary>
    /// Books like Approve but leaves the status at processing; Finalize is the next step and books
    /// from the ReceivedBy recorded here.
    /// </summary>
    public virtual void Process(
        [Filter(typeof(Meta.Security.Filter.Accounting.AssetLedger))]
        [Required]
        Ledger receivedBy)
    {
        ApproveInternal(Owner.OrganisationalUnit.SalesLedger, receivedBy);

        Status.Status = JournalStatus.Processing;
        this.Save();
    }

    [ModelMethod(GroupName = "Approval")]
    public virtual void Finalize(
        [Filter(typeof(Meta.Security.Filter.Accounting.AssetLedger))]        
        [Required]
        Ledger receivedBy)
    {
        // Moves the whole received amount from the ledger recorded at approval to the one given
        // now; only a processed payment has ReceivedBy set by that earlier approval.
        if (Status.Status != JournalStatus.Processing)
            throw new ModelException("Only a processed payment can be finalized.");

        Ledger.Book(
            this,
            ReceivedBy,
            receivedBy,
            DateTime.UtcNow,
            ReceivedAmount,
            Description);

        Status.Status = JournalStatus.Finalized;
        this.Save();
    }

    /// <summary>
    /// Books every item and finalizes at once, with the ledger choice limited to asset ledgers;
    /// ApproveAsRevenue does the same with the choice limited to revenue ledgers.
    /// </summary>
    [ModelMethod(GroupName = "Approval")]
    public virtual void Approve(
        [Filter(typeof(Meta.Security.Filter.Accounting.AssetLedger))]        
        [Required]
        Ledger receivedBy)
    {
        ApproveInternal(Owner.OrganisationalUnit.SalesLedger, receivedBy);

        Status.Status = JournalStatus.Finalized;
        this.Save();
    }

    [ModelMethod(GroupName = "Approval")]
    public virtual void ApproveAsRevenue(
        [Filter(typeof(Meta.Security.Filter.Accounting.RevenueLedgers))]
        [Required]
        Ledger receivedBy)
    {
        ApproveInternal(Owner.OrganisationalUnit.SalesLedger, receivedBy);

        Status.Status = JournalStatus.Finalized;
        this.Save();
    }

    /// <summary>
    /// Books each item's received amount between the given ledger and receivedBy on the payment's
    /// received date, which must therefore be set; for example, items of 100 and 50 give two
    /// bookings of 100 and 50. The tax rule then runs on the item's gross amount, not the received
    /// amount. It runs only when the owner calculates taxes, the category has settings with an
    /// income tax rule, and the receiving ledger is not hidden.
    /// </summary>
    private void ApproveInternal(Ledger ledger, Ledger receivedBy)
    {
        foreach (var item in Payments)
        {
            // Add to workin ref (sales) ledger

            Ledger.Book(
                this,
                ledger,
                receivedBy,
                Status.ReceivedDate.Value,
                item.ReceivedAmount,
                Description);

            // Tax calculation if enabled.
            if(Owner.CalculateTaxes()
                && item.Category.Settings != null
                && !receivedBy.Settings.IsHidden
                && item.Category.Settings.IncomeTaxRule != null)
            {
                item.Category.Settings.IncomeTaxRule.Apply(
                    this,
                    item.GrossAmount,
                    Description);
            }
        }

        if (Status == null)
            Status = new JournalStatusSettings();

        // Recorded after all bookings; Finalize later books the received amount out of this
        // ledger.
        ReceivedBy = receivedBy;
    }

    /// <summary>
    /// A declined status takes precedence; otherwise the text gives the summed received amount with
    /// the category summary, or New Payment when there are no items.
    /// </summary>
    public override string ToString()
    {
        if (Status.Status == JournalStatus.Declined)
            return "Declined Payment";

        if (Payments != null && Payments.Count > 0)
        {
            decimal amount = Payments.Sum(i => i.ReceivedAmount);
            return $"{amount:C0} on {Category}";
        }
        else
            return "New Payment";
    }
}

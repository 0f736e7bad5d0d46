/*
 * Represents an expense claim made of expense items and liabilities, with approval, decline and
 * refile actions that post ledger bookings and can reply on Telegram. While the claim is open,
 * each save recomputes every item's transfer amount, which is its amount less any withholding tax.
 * Approving recomputes those amounts against the chosen payment ledger and books each item, its
 * tax rule, its extra category costs, every liability and an optional transfer fee. It then marks
 * the claim finalized, replies to the originating Telegram message and saves. Refiling removes the
 * bookings and reopens the claim, so later saves recalculate the amounts again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrasaVia.VillaManager.Meta.Security.Filter.Accounting;
using CALRIBEX.LANVARO.Api.Telegram.Client;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Model.Attribute;
using CALRIBEX.LANVARO.Model.Telegram;
using Message = CALRIBEX.LANVARO.Meta.Resources.Message;

namespace BrasaVia.VillaManager.Model.Accounting;

/// <summary>
/// Model for expenses.
/// </summary>
[PersistedEntity]
[ModuleItem("Accounting", "Expenses")]
[GlobalSearch]
[Artwork("expense")]
public class Expense : Journal
{
    /// <summary>
    /// Gets or sets the declarer.
    /// </summary>

    [Availability(Availability.Restricted)]
    [PersistedState]
    public virtual IExpenseDeclarer Declarer { get; set; }

    /// <summary>
    /// Gets or sets the creditor.
    /// </summary>

    [PersistedState]
    [DefaultOutput]
    public virtual ICreditor Creditor { get; set; }

    /// <summary>
    /// Gets or sets the liabilities.
    /// </summary>
    [PersistedState]
    public virtual ISet<LiabilityExpense> Liabilities { get; set; }

    /// <summary>
    /// Gets or sets a boolean wether we pay withholding tax.
    /// </summary>
    [PersistedState]
    public virtual bool NoWithholdingTax { get; set; }

    /// <summary>
    /// Gets or sets the activity this expense belongs to.
    /// </summary>
    [PersistedState]
    [Required]
    [DefaultOutput]
    [Filter(typeof(ExpenseActivityForReceiver))]
    [Searchable]
    public virtual GeneralActivity Owner { get; set; }

    /// <summary>
    /// Withholding is deducted only when NoWithholdingTax is false, the owner's unit calculates
    /// taxes and PaidWith is not a ledger whose Settings.IsHidden is true. A null PaidWith counts
    /// as not hidden. Owner is read only when NoWithholdingTax is false.
    /// </summary>
    private void CalculateTransferAmount()
    {
        if (Expenses != null)
        {
            foreach (var expense in Expenses)
            {
                var hasTax = false;
                if (!NoWithholdingTax)
                {
                    hasTax = Owner.CalculateTaxes();
                }

                if (hasTax && PaidWith is not { Settings.IsHidden: true })
                {
                    var tax = expense.CalculateWithholdAmount(Creditor);

                    // An item of 1000 with a computed withholding of 150 gets a TransferAmount of
                    // 850.
                    expense.TransferAmount = expense.Amount - tax;
                }
                else
                {
                    expense.TransferAmount = expense.Amount;
                }
            }
        }
    }

    /// <summary>
    /// Gets the mutation information.
    /// </summary>
    [InsertPath]
    public virtual IEnumerable<TransationInformation> Mutations
    {
        get
        {
            var list = new List<TransationInformation>();
            // An unsaved expense has no ledger mutations, so an empty list is returned.
            if (IsSaved)
            {
                // Keeps only mutations where a liability sits on a zero side: the Ledger is a
                // liability with no debit, or the OffsetAccount is a liability with no credit.
                var findMutation = LedgerMutation.GetMutations(this).Where(i =>
                    i.Debit == 0 && i.Ledger.Type.IsLiability ||
                    i.Credit == 0 && i.OffsetAccount.Type.IsLiability).ToList();
                foreach (var element in findMutation)
                {
                    var info = new TransationInformation();
                    // Both branches report the liability as the destination: the offset account
                    // with its Debit when it is the liability, else the ledger with its Credit.
                    if (element.OffsetAccount.Type.IsLiability)
                    {
                        info.To     = element.OffsetAccount;
                        info.Amount = element.Debit;
                    }
                    else
                    {
                        info.To     = element.Ledger;
                        info.Amount = element.Credit;
                    }

                    list.Add(info);
                }
            }

            return list;
        }
    }

    /// <summary>
    /// Gets or sets the expenses.
    /// </summary>
    [PersistedState]
    public virtual ISet<ExpenseJournalItem> Expenses { get; set; }

    /// <summary>
    /// Gets the amount.
    /// </summary>
    [PropertyContext("currency")]
    [FormatString("{0:C0}")]
    public virtual decimal TransferAmount
    {
        get
        {
            // The total is computed the same way in either status. It adds the items' transfer
            // amounts to the liability amounts, and a null or empty set adds 0. For example, items
            // of 850 and 200 plus a liability of 100 give 1150.
            if (Status is { Status: JournalStatus.Finalized })
            {
                decimal amount = 0;
                if (Expenses != null && Expenses.Count() > 0)
                {
                    amount += Expenses.Sum(i => i.TransferAmount);
                }

                if (Liabilities != null && Liabilities.Count() > 0)
                {
                    amount += Liabilities.Sum(i => i.Amount);
                }

                return amount;
            }
            else
            {
                decimal amount = 0;
                if (Expenses != null && Expenses.Count() > 0)
                {
                    amount += Expenses.Sum(i => i.TransferAmount);
                }

                if (Liabilities != null && Liabilities.Count() > 0)
                {
                    amount += Liabilities.Sum(i => i.Amount);
                }

                return amount;
            }
        }
    }

    /// <summary>
    /// Gets the expenses query.
    /// </summary>
    /// <returns>The expenses query.</returns>
    public static IQueryable<Expense> GetExpenses()
    {
        // Open and declined expenses are excluded, so every report query built on this one only
        // sees processing or finalized expenses.
        return EntityStore.Query<Expense>().Where(i => (i.Status.Status == JournalStatus.Processing || i.Status.Status == JournalStatus.Finalized));
    }

    /// <summary>
    /// Gets the expenses query.
    /// </summary>
    /// <returns>The expenses query.</returns>
    public static IQueryable<Expense> GetExpenses(DateTime start, DateTime end)
    {
        // Both bounds are cut to midnight, and the range includes start and excludes end. A start
        // at 14:30 therefore covers that whole day, and an end on the same day as start matches
        // nothing.
        return GetExpenses()
            .Where(i => i.Status.ReceivedDate >= start.Date && i.Status.ReceivedDate < end.Date);
    }

    /// <summary>
    /// Gets the expenses query for a given time frame and organisation.
    /// </summary>
    /// <param name="organisation">The organisation.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    /// <returns>The expenses query.</returns>
    public static IQueryable<Expense> GetExpenses(IDebitor organisation, DateTime start, DateTime end)
    {
        // Matches on the organisation of the owning activity's organisational unit, not on the
        // creditor.
        return GetExpenses(start, end).Where(i => i.Owner.OrganisationalUnit.Organisation == organisation);
    }

    /// <summary>
    /// Gets the expenses query for a given time frame and activity.
    /// </summary>
    /// <param name="owner">The activity.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    /// <returns>The expenses query.</returns>
    public static IQueryable<Expense> GetExpenses(GeneralActivity owner, DateTime start, DateTime end)
    {
        // Applies the same half-open date-only range as the two-date overload, with an extra
        // filter on the owning activity.
        return GetExpenses().Where(i => i.Owner == owner && i.Status.ReceivedDate >= start.Date &&
                                        i.Status.ReceivedDate < end.Date);
    }

    private Ledger GetLedger()
    {
        // The owner's expense ledger is the account each item is booked against.
        return Owner.OrganisationalUnit.ExpenseLedger;
    }

    private void ApproveInternal(Ledger paidWith, decimal transferFee)
    {
        // Creates Status when it is missing, because every booking below reads
        // Status.ReceivedDate.Value. That call throws InvalidOperationException if ReceivedDate
        // has no value.
        if (Status == null)
        {
            Status = new JournalStatusSettings();
        }

        foreach (var expense in Expenses)
        {
            // The transfer amount is recomputed against the paidWith argument, because the
            // PaidWith property is only assigned after all bookings are made. Owner.CalculateTaxes
            // is only called when the first two checks pass.
            if (!NoWithholdingTax && paidWith.Settings is not { IsHidden: true } && Owner.CalculateTaxes())
            {
                var tax = expense.CalculateWithholdAmount(Creditor);
                expense.TransferAmount = expense.Amount - tax;
            }
            else
            {
                expense.TransferAmount = expense.Amount;
            }

            var ledger = GetLedger();
            // A negative transfer amount swaps the two accounts and books the absolute value, so
            // Book always gets a positive amount. For example, -50 is booked as 50 with the
            // expense ledger and paidWith exchanged.
            if (expense.TransferAmount < 0)
            {
                Ledger.Book(this, ledger, paidWith, Status.ReceivedDate.Value, Math.Abs(expense.TransferAmount), Description);
            }
            else
            {
                Ledger.Book(this, paidWith, ledger, Status.ReceivedDate.Value, expense.TransferAmount, Description);
            }

            // The category's expense tax rule is applied to the item's TaxBase, not to its
            // transfer amount. This happens only when taxes are calculated, the category has
            // settings with a rule, and paidWith is not hidden.
            if (Owner.CalculateTaxes() && expense.Category.Settings != null && paidWith.Settings is not { IsHidden: true } &&
                expense.Category.Settings.ExpenseTaxRule != null)
            {
                expense.Category.Settings.ExpenseTaxRule.Apply(Creditor, this, expense.TaxBase, Description);
            }

            if (expense.Category.OtherCosts != null)
            {
                foreach (var cost in expense.Category.OtherCosts)
                {
                    // Percentage is stored as a percent, not a fraction. A percentage of 2.5 on a
                    // TaxBase of 1000 books 25, and decimal division keeps the fractional part.
                    var amount = (cost.Percentage / 100) * expense.TaxBase;
                    Ledger.Book(this, cost.Ledger, cost.OffsetAccount, Status.ReceivedDate.Value, amount, Description);
                }
            }
        }

        foreach (var liability in Liabilities)
        {
            // Each liability is booked between paidWith and its own liability ledger for its own
            // amount, with no tax handling.
            Ledger.Book(this, paidWith, liability.Liability, Status.ReceivedDate.Value, liability.Amount, Description);
        }

        // A fee of zero or less is ignored. A positive fee requires paidWith to be a bank account,
        // otherwise a ModelException is thrown before the expense is marked finalized.
        if (transferFee > 0)
        {
            if (paidWith.Bank == null || paidWith.Bank.IsBankAccount == false)
            {
                throw new ModelException(
                    "A transfer fee has been added, but it was paid with a non bank account.");
            }

            Ledger.Book(this, paidWith, paidWith.Bank.TransferFeeLedger, Status.ReceivedDate.Value, transferFee,
                "Transfer fee");
        }

        // PaidWith and the finalized status are set only after every booking has succeeded.
        PaidWith        = paidWith;
        Status.Status   = JournalStatus.Finalized;
        // A reply is sent only when the expense came in through a bot and carries a message ID.
        // The reply holds the recomputed total TransferAmount and the payment ledger's public
        // name.
        if (Status.ReceivedBy != null && !string.IsNullOrEmpty(Status.MessageID))
        {
            var client = new TelegramClient(Status.ReceivedBy.ApiKey);
            client.ReplyTo(Status.MessageID, string.Format(Message.ExpenseApproved, TransferAmount, paidWith.PublicName));
        }

        // The status is already finalized at this point, so OnSaving skips the recalculation and
        // keeps the amounts computed against paidWith.
        this.Save();
    }

    /// <summary>
    /// Approves the expense.
    /// </summary>
    /// <param name="paidWith">The ledger this expense was paid with.</param>
    /// <param name="transferFee">The transfer fee this expense incurred.</param>
    [ModelMethod(GroupName = "Approval")]
    public virtual void Approve(
        [Required]
        [Filter(typeof(AssetLedger))]
        Ledger paidWith, [PropertyContext("currency")]
            decimal transferFee)
    {
        // This is the asset-ledger path, where a transfer fee may be given.
        ApproveInternal(paidWith, transferFee);
    }

    /// <summary>
    /// Approves the expense.
    /// </summary>
    /// <param name="paidWith">The ledger this expense was paid with.</param>
    [ModelMethod(GroupName = "Approval")]
    public virtual void ApproveAsLiability(
        [Required]
        [Filter(typeof(LiabilityLedgers))]
        Ledger paidWith)
    {
        // Passes a fee of zero, so the bank-account check for transfer fees never applies on this
        // path.
        ApproveInternal(paidWith, 0);
    }

    /// <summary>
    /// Declines this expense.
    /// </summary>
    /// <param name="reason">The reason.</param>
    [ModelMethod(GroupName = "Approval", ConfirmMessage = "Are you sure you with to decline this expense?")]
    public override void Decline([PropertyContext("multiline")] string reason)
    {
        // The base method marks the claim declined and saves it before the Telegram reply is
        // attempted.
        base.Decline(reason);
        if (Status.ReceivedBy != null && !string.IsNullOrEmpty(Status.MessageID))
        {
            var client = new TelegramClient(Status.ReceivedBy.ApiKey);
            client.ReplyTo(Status.MessageID,
                string.Format(Message.ExpenseDeclined, reason));
        }
    }

    /// <summary>
    /// Resets the expense, and puts it in a Open state.
    /// </summary>
    [ModelMethod(GroupName = "Approval", ConfirmMessage = "Are you sure you want to clear all mutations and re file this expense?")]
    public virtual void Refile()
    {
        // All bookings are removed first, then the claim is reopened and PaidWith is cleared. The
        // next open save then recalculates transfer amounts with no payment ledger.
        Ledger.RemoveFromLedger(this);
        Status.Status = JournalStatus.Open;
        PaidWith      = null;
        this.Save(false);

        if (Status.ReceivedBy != null && !string.IsNullOrEmpty(Status.MessageID))
        {
            var client = new TelegramClient(Status.ReceivedBy.ApiKey);
            client.ReplyTo(Status.MessageID, Message.ExpenseReEvaluating);
        }
    }

    /// <summary>
    /// Gets the ledger this expense was paid with.
    /// </summary>
    [PersistedState]
    [Availability(Availability.Restricted)]
    public virtual Ledger PaidWith { get; set; }

    /// <summary>
    /// Gets the amount.
    /// </summary>
    [PropertyContext("currency")]
    [FormatString("{0:C0}")]
    public virtual decimal Amount
    {
        get
        {
            // This is the gross total before withholding, so it can differ from TransferAmount.
            if (Expenses != null)
            {
                return Expenses.Sum(i => i.Amount);
            }

            return 0;
        }
    }

    /// <inheritdoc/>
    public override void OnCreating()
    {
        // Transfer amounts are computed before the base creation logic runs, which sets up Status,
        // the received date and the mutation ID.
        CalculateTransferAmount();
        base.OnCreating();
    }

    /// <inheritdoc/>
    protected override void OnSaving(UpdateChangeContext context)
    {
        // Status must be non-null here. Recalculation happens only while the claim is open, so
        // finalized or declined amounts stay as they were booked.
        if (Status.Status == JournalStatus.Open)
        {
            CalculateTransferAmount();
        }

        base.OnSaving(context);
    }

    /// <summary>
    /// Gets or sets the image.
    /// </summary>
    [PersistedState]
    [Availability(Availability.Restricted)]
    public virtual EntityImage Image { get; set; }

    /// <summary>
    /// Used only in ToString. It returns "None" for no items, the category name for exactly one
    /// item and "Multiple" otherwise.
    /// </summary>
    private string Category
    {
        get
        {
            if (Expenses == null || Expenses.Count == 0)
            {
                return "None";
            }

            if (Expenses.Count == 1)
            {
                return Expenses.First().Category.Name;
            }

            return "Multiple";
        }
    }

    /// <inheritdoc/>
    public override string ToString()
    {
        // Checks run in order: a declined claim first, then any non-zero gross amount, then the
        // new-claim fallback. An open claim with no items therefore reads as newly filed.
        if (Status.Status == JournalStatus.Declined)
        {
            return string.Format("Declined expense from {0}", Declarer);
        }

        if (Amount != 0)
        {
            return string.Format("{0:C0} on {1}", Amount, Category);
        }

        return string.Format("New expense filed by {0}", Declarer);
    }
}

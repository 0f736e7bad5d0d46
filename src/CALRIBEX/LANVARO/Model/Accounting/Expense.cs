/*
 * Records a declared expense: a creditor, a set of expense items and paid liabilities, and it
 * books them on ledgers when approved. Each time the expense is created or saved, any item whose
 * transfer amount is still zero gets one, net of withholding tax. Approve either books the whole
 * expense through ApproveInternal or, after Process has already booked it to accounts payable,
 * only moves the transfer amount from the chosen fund. Refile removes the bookings and reopens the
 * expense, and Decline clears its items. Static queries filter booked expenses by received date,
 * and an export totals open ones per creditor as CSV.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Telegram;
using CALRIBEX.LANVARO.Model.Attribute;
using CALRIBEX.LANVARO.Meta.Module;
using System.IO;
using System.Text;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    /// <summary>
    /// Represents an expense
    /// </summary>
    [PersistedEntity, ModuleItem("Accounting","Expenses"), GlobalSearch, Artwork("accounting", "expense")]
    public class Expense : Journal
    {
        /// <summary>
        /// gets or sets the user who declared this expense
        /// </summary>
        [Availability()]
        [PersistedState]
        [CALRIBEX.LANVARO.Model.Attribute.QuickFilter]
        public virtual ITelegramUser Declarer
        {
            get;
            set;
        }

        /// <summary>
        /// Exports all open expenses to a csv file for bank files
        /// grouped by creditor
        /// </summary>
        [ModelExport]
        public static FileContent ExportOpenGroupedByCreditor()
        {
            // Rows are ExpandoObjects, so CsvHelper takes the columns from the members each row
            // assigns. Both branches below assign the same members in the same order, so every row
            // has the same columns.
            var rows = new System.Collections.Generic.List<dynamic>();
            // Only expenses that have a creditor and are still Open or Processing count. Finalized
            // and declined ones are already settled or dropped.
            var byCreditor = EntityStore
                              .Query<Expense>()
                              .Where(i => (i.Creditor != null) && (i.Status.Status == JournalStatus.Open || i.Status.Status == JournalStatus.Processing))
                              .GroupBy(i => i.Creditor);
            foreach (var creditor in byCreditor)
            {
                // This uses the TransferAmount property, which includes liabilities. For example,
                // two open expenses of 100 and 50 for one creditor give a single row of 150. A
                // creditor whose total is zero or negative gets no row.
                var toPay = creditor.Sum(i => i.TransferAmount);
                if (toPay > 0)
                {
                    dynamic row = new System.Dynamic.ExpandoObject();
                    row.Creditor = creditor.Key.Name;
                    // A creditor without bank information still gets a row, with empty bank
                    // columns.
                    if (creditor.Key.BankInformation != null)
                    {
                        row.Bank = creditor.Key.BankInformation.Bank.Name;
                        row.AccountName = creditor.Key.BankInformation.AccountName;
                        row.AccountNumber = creditor.Key.BankInformation.AccountNumber;
                    }
                    else
                    {
                        row.Bank = null;
                        row.AccountName = null;
                        row.AccountNumber = null;
                    }
                    row.TransferAmount = toPay;
                    rows.Add(row);
                }
            }
            // The invariant culture keeps decimal amounts written with a point whatever the server
            // culture is. The bytes are taken from the StringWriter before the usings dispose it.
            using (var writer = new StringWriter())
            using (var csvWriter = new CsvHelper.CsvWriter(writer, System.Globalization.CultureInfo.InvariantCulture, false))
            {
                csvWriter.WriteRecords(rows);
                return new FileContent("export.csv", Encoding.UTF8.GetBytes(writer.ToString()));
            }
        }

        /// <summary>
        /// Processes this expense for approvement
        /// </summary>
        public virtual void Process()
        {
            // This books each item from accounts payable into the expense ledger, with no fee.
            // ApproveInternal leaves PaidWith as accounts payable and marks the expense Finalized,
            // so the next line sets it back to Processing. Approve then moves the money out of
            // that PaidWith account.
            ApproveInternal(Activity.OrganisationalUnit.ExpenseLedger, Activity.OrganisationalUnit.AccountsPayable, 0);
            Status.Status = JournalStatus.Processing;
            EntityHelper.Save(this);
        }

        /// <summary>
        /// Sets this expense as complated
        /// If not already set, completed date is also set
        /// </summary>
        private void SetAsComplete() 
        {
            // An existing completed date is kept, so after Refile and a second approval the first
            // completion date remains.
            Status.Status = JournalStatus.Finalized;
            if (!Status.CompletedDate.HasValue)
                Status.CompletedDate = DateTime.UtcNow;
            EntityHelper.Save(this);
        }

        /// <summary>
        /// Gets the bank information (to which this expense will get trasferred
        /// </summary>
        [InsertPath, Availability()]
        public virtual BankInformation BankInformation
        {
            get
            {
                // Bank details come from the creditor, so the value is null whenever no creditor
                // is set.
                if (Creditor != null)
                    return Creditor.BankInformation;
                return null;
            }
        }

        /// <summary>
        /// Gets the creditor for this journal
        /// </summary>
        [PersistedState, DefaultOutput, CALRIBEX.LANVARO.Model.Attribute.QuickFilter]
        public virtual ICreditor Creditor
        {
            get;
            set;
        }

        /// <summary>
        /// gets or sets the liabilities paid with this expense
        /// </summary>
        [PersistedState]
        public virtual ISet<LiabilityExpense> Liabilities
        {
            get;
            set;
        }

        /// <summary>
        /// gets or sets whether withholding taxes are skipped for this expense
        /// </summary>
        [PersistedState]
        public virtual bool NoWithholdingTax
        {
            get;
            set;
        }

        /// <summary>
        /// Only items whose TransferAmount is zero are filled, so amounts already written by
        /// ApproveInternal survive later saves. An item whose net really is zero is recomputed on
        /// every save. A missing PaidWith counts as a fund that is not hidden, so withholding
        /// applies before a fund is chosen. For example, Amount 1000 with 100 withheld gives 900.
        /// </summary>
        private void CalculateTransferAmount()
        {
            if (Expenses != null)
            {
                foreach(var expense in Expenses)
                {
                    if (expense.TransferAmount == 0)
                    {
                        if (!NoWithholdingTax && (PaidWith == null || PaidWith.Settings == null || !PaidWith.Settings.IsHidden))
                            expense.TransferAmount = expense.Amount - expense.CalculateWithholdAmount(Activity, Creditor);
                        else
                            expense.TransferAmount = expense.Amount;
                    }
                }
            }
        }

        /// <summary>
        /// The result is empty until the expense is saved. Otherwise it lists the ledger mutations
        /// for this journal where a zero debit sits on a non-liability ledger or a zero credit sits
        /// on a non-liability offset account. Whichever branch runs, From is the mutation's ledger,
        /// To is its offset account, and Amount is the debit when that is positive, otherwise the
        /// credit.
        /// </summary>
        public virtual IEnumerable<TransationInformation> Mutations
        {
            get
            {
                List<TransationInformation> mutations = new List<TransationInformation>();
                if (this.IsSaved)
                {
                    foreach(LedgerMutation mutation in LedgerMutation
                                        .GetMutations(this)
                                        .Where(i => (i.Debit == 0 && !i.Ledger.Type.IsLiability) || (i.Credit == 0 && !i.OffsetAccount.Type.IsLiability)))
                    {
                        TransationInformation transfer = new TransationInformation();
                        transfer.FiledDate = mutation.FiledDate;
                        if (mutation.OffsetAccount.Type.IsLiability)
                        {
                            transfer.From = mutation.Ledger;
                            transfer.To = mutation.OffsetAccount;
                            transfer.Amount = mutation.Debit > 0 ? mutation.Debit : mutation.Credit;
                        }
                        else
                        {
                            transfer.From = mutation.Ledger;
                            transfer.To = mutation.OffsetAccount;
                            transfer.Amount = mutation.Debit > 0 ? mutation.Debit : mutation.Credit;
                        }
                        mutations.Add(transfer);
                    }
                }
                return mutations;
            }
        }

        /// <summary>
        /// gets or sets the expenses in this item
        /// </summary>
        [PersistedState]
        public virtual ISet<ExpenseJournalItem> Expenses
        {
            get;
            set;
        }

        /// <summary>
        /// Adds a new expense to this journal
        /// </summary>
        public virtual void AddExpense(JournalCategory category, decimal amount)
        {
            // The set is created on first use. The new item's TransferAmount stays zero, which
            // CalculateTransferAmount treats as not yet computed.
            if (Expenses == null)
                Expenses = new HashSet<ExpenseJournalItem>();
            ExpenseJournalItem expense = new ExpenseJournalItem();
            expense.Category = category;
            expense.Amount = amount;
            Expenses.Add(expense);
            EntityHelper.Save(this, false);
        }

        /// <summary>
        /// Gets the total amount to transfer for this expense, including liabilities
        /// </summary>
        [PropertyContext("currency"), FormatString("{0:C0}")]
        public virtual decimal TransferAmount
        {
            // Both branches give the same sum: the items' net transfer amounts plus every
            // liability amount. For example, items netting 900 and 50 with one liability of 200
            // give 1150. A null or empty set adds nothing.
            get
            {
                if (Status != null && Status.Status == JournalStatus.Finalized)
                {
                    decimal amount = 0;
                    if (Expenses != null && Expenses.Count() > 0)
                        amount  += Expenses.Sum(i => i.TransferAmount);
                    if (Liabilities != null && Liabilities.Count() > 0)
                        amount += Liabilities.Sum(i => i.Amount);
                    return amount;
                }
                else
                {
                    decimal amount = 0;
                    if (Expenses != null && Expenses.Count() > 0)
                        amount += Expenses.Sum(i => i.TransferAmount);
                    if (Liabilities != null && Liabilities.Count() > 0)
                        amount += Liabilities.Sum(i => i.Amount);
                    return amount;
                }
            }
        }

        /// <summary>
        /// Only Processing and Finalized expenses are returned, that is the ones already booked.
        /// Open and declined expenses are left out.
        /// </summary>
        public static IQueryable<Expense> GetExpenses()
        {
            return EntityStore
                    .Query<Expense>()
                    .Where(i => i.Status.Status == JournalStatus.Processing || i.Status.Status == JournalStatus.Finalized);
        }

        /// <summary>
        /// Gets expenses for the specified period
        /// </summary>
        public static IQueryable<Expense> GetExpenses(DateTime start, DateTime end)
        {
            // Dates are compared by day only: start is inclusive and end is exclusive. A start of
            // day 1 and an end of day 8 covers days 1 through 7.
            return GetExpenses()
                    .Where(i => i.Status.ReceivedDate.Value.Date >= start.Date && i.Status.ReceivedDate.Value.Date < end.Date);
        }

        /// <summary>
        /// Gets expenses for the specified period
        /// </summary>
        public static IQueryable<Expense> GetExpenses(IDebitor organisation, DateTime start, DateTime end)
        {
            // The date range is narrowed to expenses whose activity's organisational unit belongs
            // to the given organisation.
            return GetExpenses(start, end)
                    .Where(i => i.Activity.OrganisationalUnit.Organisation == organisation);
        }


        /// <summary>
        /// Gets expenses for the specified period
        /// </summary>
        public static IQueryable<Expense> GetExpenses(GeneralActivity owner, DateTime start, DateTime end)
        {
            // The date rule is the same as in the two-date overload, with a filter on the owning
            // activity added.
            return GetExpenses()
                    .Where(i => i.Activity == owner && i.Status.ReceivedDate.Value.Date >= start.Date && i.Status.ReceivedDate.Value.Date < end.Date);
        }

        /// <summary>
        /// The result is true as soon as any item's category has a tax rule with at least one
        /// withholding tax. Missing settings, rules or tax lists are skipped. Expenses must not be
        /// null here, since it is enumerated directly.
        /// </summary>
        private bool IsCreditorRequired()
        {
            foreach (var journalitem in Expenses)
            {
                if (journalitem.Category.Settings == null)
                    continue; // N/A
                if (journalitem.Category.Settings.ExpenseTaxRule == null)
                    continue; // N/A
                if (journalitem.Category.Settings.ExpenseTaxRule.WithholdingTaxes == null)
                    continue; // N/A
                if (journalitem.Category.Settings.ExpenseTaxRule.WithholdingTaxes.Count > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The creditor only has to qualify when withholding taxes apply. It then needs either a
        /// tax number or an ID card. Without withholding, or without a creditor, the result is
        /// true.
        /// </summary>
        private bool IsCreditorValidForTaxes()
        {
            if (IsCreditorRequired() && Creditor != null) // if tax have been marked for deduction, we need the social security number or tax number
            {
                if (Creditor.TaxationSettings != null && Creditor.TaxationSettings.HasTaxNumber)
                    return true;
                    
                if (Creditor.IDCard != null && Creditor.IDCard.HasIDCard)
                    return true;
                                    
                return false;
            }
            return true;
        }

        /// <summary>
        /// This covers both ways withholding can block approval: there is no creditor at all, or
        /// the creditor lacks tax identification. Either way it throws before any booking is made.
        /// </summary>
        private void ValidateApprove()
        {
            if (Creditor == null && IsCreditorRequired())
                throw new ModelException("This expense has withholding taxes assigned. To approve this expense a creditor is required");

            if (Creditor != null && !IsCreditorValidForTaxes())
                throw new ModelException("This expense has withholding taxes assigned, but we are lacking tax information for the selected creditor. Please provice the tax information before approving this expense.");
        }

        /// <summary>
        /// If no invoice is attached yet, a receipt is rendered through the accounting module and
        /// stored as an image. The image entity is saved before its content is written.
        /// </summary>
        private void ApproveInternal(Ledger ledger, Ledger paidWith, decimal transferFee)
        {
            if (Invoice == null)
            {
                var file = Application
                            .Current
                            .ResolveModule<AccountingModule>(true)
                            .RenderReceipt(this);
                if (file != null)
                {
                    Invoice = new EntityImage();
                    Invoice.Filename = file.Name;
                    EntityHelper.Save(Invoice);
                    Invoice.Write(file.Content);
                }
            }

            // A status is created if none exists, because the end of this method writes Status and
            // CompletedDate.
            if (Status == null)
                Status = new JournalStatusSettings();

            foreach(ExpenseJournalItem expense in Expenses)
            {
                // Unlike CalculateTransferAmount, this overwrites every item's transfer amount. As
                // there, a fund without settings counts as not hidden. This throws when Expenses
                // is null.
                if (!NoWithholdingTax && (paidWith.Settings == null || !paidWith.Settings.IsHidden))
                    expense.TransferAmount = expense.Amount - expense.CalculateWithholdAmount(Activity, Creditor);
                else
                    expense.TransferAmount = expense.Amount;

                // We might end up approving this expense with a negative amount. If this is the case, we will book it as income, since this is true.
                if (expense.TransferAmount < 0)
                    Ledger.Book(this, ledger, paidWith, GetBookDate(), Math.Abs(expense.TransferAmount), Description);
                else
                    Ledger.Book(this, paidWith, ledger, GetBookDate(), expense.TransferAmount, Description);

                // Apply tax rules
                if (expense.Category.Settings != null && (paidWith.Settings == null || !paidWith.Settings.IsHidden) && expense.Category.Settings.ExpenseTaxRule != null)
                    expense.Category.Settings.ExpenseTaxRule.Apply(Activity, Creditor, this, expense.TaxBase, Description);

                // Apply other costs
                if (expense.Category.OtherCosts != null)
                {
                    foreach(var otherCost in expense.Category.OtherCosts)
                    {
                        // Each other cost is a percentage of the item's tax base. For example, 5
                        // percent of a tax base of 800 books 40 from the cost's ledger to its
                        // offset account.
                        var otherCostAmount = ((otherCost.Percentage / 100M) * expense.TaxBase);
                        Ledger.Book(this, otherCost.Ledger, otherCost.OffsetAccount, GetBookDate(), otherCostAmount, Description);
                    }
                }
            }

            // Each paid liability is booked from the paying fund to the liability ledger at its
            // full amount, with no withholding.
            if (Liabilities != null)
            {
                foreach(LiabilityExpense expense in Liabilities)
                    Ledger.Book(this, paidWith, expense.Liability, GetBookDate(), expense.Amount, Description);
            }

            // A fee of zero or less books nothing. A positive fee goes from the fund to the unit's
            // payment fees ledger.
            if (transferFee > 0)
                Ledger.Book(this, paidWith, Activity.OrganisationalUnit.PaymentFeesLedger, GetBookDate(), transferFee, "Transfer fee");

            // PaidWith is recorded only after all bookings. When called from Process, this is
            // accounts payable, which Approve later books against.
            PaidWith = paidWith;
            Status.Status = JournalStatus.Finalized;
            if (!Status.CompletedDate.HasValue)
                Status.CompletedDate = DateTime.UtcNow;
            // A reply is sent only when the expense arrived as a message with a known receiver and
            // message ID. The revenue wording is used when the creditor is the own organisation.
            // The amount quoted is TransferAmount, after the item amounts were overwritten above.
            if (Status.ReceivedBy != null && !String.IsNullOrEmpty(Status.MessageID))
            {
                if (Creditor != null && Creditor.IsOwnOrganisation())
                    new CALRIBEX.LANVARO.Api.Telegram.Client.TelegramClient(Status.ReceivedBy.ApiKey).ReplyTo(Status.MessageID, String.Format(Meta.Resources.Message.ExpenseApprovedAsRevenue, TransferAmount, paidWith.PublicName));
                else
                    new CALRIBEX.LANVARO.Api.Telegram.Client.TelegramClient(Status.ReceivedBy.ApiKey).ReplyTo(Status.MessageID, String.Format(Meta.Resources.Message.ExpenseApproved, TransferAmount, paidWith.PublicName));
            }
            EntityHelper.Save(this);
        }

        /// <summary>
        /// Approves this expense and books it on the ledger account
        /// </summary>
        [ModelMethod(GroupName="Approval")]
        public virtual void Approve(
            [Required, CALRIBEX.LANVARO.Model.Attribute.Filter(typeof(CALRIBEX.LANVARO.Meta.Security.Filter.Accounting.ApprovingExpenseLedgers))] Ledger paidWith, 
            [PropertyContext("currency")] decimal transferFee)
        {
            // A finalized expense has been booked already; approving it again would book it twice.
            if (Status != null && Status.Status == JournalStatus.Finalized)
                throw new ModelException("This expense has already been approved.");

            // Validation runs before either branch, so neither path books anything for an expense
            // that fails the withholding checks.
            ValidateApprove();

            // A processed expense has already been booked to accounts payable in PaidWith, so
            // approving it only moves the TransferAmount booked there (net of withholding, with
            // the liabilities) from the chosen fund to that account. No taxes or fee are booked a
            // second time, and transferFee is ignored.
            if (Status != null && Status.Status == JournalStatus.Processing)
            {
                Ledger.Book(this, paidWith, PaidWith, GetBookDate(), TransferAmount, Description);
            }
            else
            {
                // An Open expense, or one without a status, gets the full booking: items, taxes,
                // other costs, liabilities and the fee.
                ApproveInternal(Activity.OrganisationalUnit.ExpenseLedger, paidWith, transferFee);
            }
            // SetAsComplete saves the expense itself and turns a Processing status into Finalized.
            // The following Save stores the expense again.
            SetAsComplete();
            EntityHelper.Save(this);
        }

        /// <summary>
        /// Declines this expense
        /// </summary>
        [ModelMethod(GroupName="Approval", ConfirmMessage="Are you sure you with to decline this expense?")]
        public override void Decline([PropertyContext("multiline")] string reason)
        {
            // Items and liabilities are emptied before the base decline, so Amount and
            // TransferAmount become zero. The reply quotes the reason, under the same message
            // conditions as approval.
            if (Liabilities != null)
                Liabilities.Clear();
            if (Expenses != null)
                Expenses.Clear();
            base.Decline(reason);
            if (Status.ReceivedBy != null && !String.IsNullOrEmpty(Status.MessageID))
                new CALRIBEX.LANVARO.Api.Telegram.Client.TelegramClient(Status.ReceivedBy.ApiKey).ReplyTo(Status.MessageID, String.Format(Meta.Resources.Message.ExpenseDeclined, reason));
        }

        /// <summary>
        /// Allows refiling of an already approved expense
        /// </summary>
        [ModelMethod(GroupName="Approval", ConfirmMessage="Are you sure you want to clear all mutations and re file this expense?")]
        public virtual void Refile()
        {
            // The status is read before it is reset, so the reply only goes out when a finalized
            // expense is reopened. Item transfer amounts and the completed date are left as they
            // were. Because the amounts are non-zero, CalculateTransferAmount will not recompute
            // them.
            var previousStatus = Status.Status;
            Ledger.RemoveFromLedger(this);
            Status.Status = JournalStatus.Open;
            PaidWith = null;
            EntityHelper.Save(this, false);
            if (previousStatus == JournalStatus.Finalized && Status.ReceivedBy != null && !String.IsNullOrEmpty(Status.MessageID))
                new CALRIBEX.LANVARO.Api.Telegram.Client.TelegramClient(Status.ReceivedBy.ApiKey).ReplyTo(Status.MessageID, CALRIBEX.LANVARO.Meta.Resources.Message.ExpenseReEvaluating);
        }

        /// <summary>
        /// Gets the fund at which this expense have been paid with
        /// If null, the expense isnt approved yet
        /// </summary>
        [PersistedState, Availability()]
        public virtual Ledger PaidWith
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the total amount of expenses on this expense
        /// </summary>
        [PropertyContext("currency"), FormatString("{0:C0}")]
        public virtual decimal Amount
        {
            // This is the gross total of item amounts before withholding. Liabilities are not
            // included, unlike TransferAmount.
            get
            {
                if (Expenses != null)
                    return Expenses.Sum(i => i.Amount);
                else
                    return 0.0M;
            }
        }

        /// <summary>
        /// A received date is stamped when missing, because the period queries filter on it.
        /// Transfer amounts are then computed before the base creation logic runs.
        /// </summary>
        public override void OnCreating()
        {
            if (Status == null)
                Status = new JournalStatusSettings();
            if (!Status.ReceivedDate.HasValue)
                Status.ReceivedDate = DateTime.UtcNow;
            CalculateTransferAmount();
            base.OnCreating();
        }

        /// <summary>
        /// Recomputing on every save fills in transfer amounts for items added since the last save.
        /// </summary>
        protected override void OnSaving(UpdateChangeContext context)
        {
            CalculateTransferAmount();
            base.OnSaving(context);
        }

        /// <summary>
        /// This gives a short label for ToString: "None" for no items, the category name for
        /// exactly one item, and "Multiple" otherwise.
        /// </summary>
        private String Category
        {
            get
            {
                if (Expenses == null || Expenses.Count == 0)
                    return "None";
                if (Expenses.Count == 1)
                    return Expenses.First().Category.Name;
                return "Multiple";    
            }
        }

        /// <summary>
        /// The declined check comes first because Decline empties the items, which would otherwise
        /// lead to the "new expense" text. A non-zero gross amount shows the net transfer amount as
        /// currency with no decimals. For example, one "Travel" item of 1000 netting 900 reads as
        /// 900 on Travel.
        /// </summary>
        public override string ToString()
        {
            if (Status.Status == JournalStatus.Declined)
                return String.Format("Declined expense from {0}", Declarer);

            if (Amount != 0)
                return String.Format("{0:C0} on {1}", TransferAmount, Category);
            else
                return String.Format("New expense filed by {0}", Declarer);
        }
    }
}

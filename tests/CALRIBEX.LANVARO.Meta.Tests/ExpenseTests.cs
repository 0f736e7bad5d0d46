/*
 * Exercises the expense journal. Each test builds ledgers, categories and creditors through a
 * Books fixture and files an expense. It then drives the expense through Process, Approve, Decline
 * or Refile and checks ledger balances, status, bookings and bot replies. The private helpers save
 * every entity they create. TaxedCategory also replaces the activity's applied taxes, which the
 * tax tests then rely on or change. Balance looks ledgers up by name in the store, so the tax
 * helpers give every ledger a distinct name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CALRIBEX.LANVARO.Api.Telegram.Client;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Model.CRM;
using CALRIBEX.LANVARO.Model.Telegram;
using Xunit;

namespace CALRIBEX.LANVARO.Meta.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test starts from its own fixture.
    /// </summary>
    public class ExpenseTests
    {
        /// <summary>
        /// Holds the activity, organisation and ledgers such as Bank, Costs, Payable and Fees that
        /// the tests book against.
        /// </summary>
        private readonly Books _books = new Books();

        /// <summary>
        /// A null mode leaves TaxationSettings unset, which gives a creditor without a tax number.
        /// Any other mode sets HasTaxNumber to true with that type.
        /// </summary>
        private Organisation NewCreditor(string name, TaxationMode? mode = TaxationMode.Company)
        {
            var creditor = new Organisation { Name = name };
            if (mode.HasValue)
                creditor.TaxationSettings = new TaxationSettings { HasTaxNumber = true, Type = mode.Value };
            EntityHelper.Save(creditor);
            return creditor;
        }

        /// <summary>
        /// The expense is saved first and then gets one item of the given amount. With no creditor
        /// argument it has no creditor, which Approve rejects when withholding applies.
        /// </summary>
        private Expense NewExpense(JournalCategory category, decimal amount, ICreditor creditor = null)
        {
            var expense = new Expense { Activity = _books.Activity, Creditor = creditor, Description = "Supplies" };
            EntityHelper.Save(expense);
            expense.AddExpense(category, amount);
            return expense;
        }

        /// <summary>
        /// Pairs a liability ledger with an expense ledger named with a " costs" suffix, so every
        /// name stays unique for Balance.
        /// </summary>
        private TaxLedgerInformation TaxLedgers(string name)
        {
            return new TaxLedgerInformation { Ledger = Books.NewLedger(name, liability: true), OffsetAccount = Books.NewLedger(name + " costs", expense: true) };
        }

        /// <summary>
        /// A category with 10% VAT in its amounts, and a tax rule of 5% income tax, 10% VAT and a
        /// withholding tax of 2% for creditors of the given mode, all applied by the activity.
        /// </summary>
        private JournalCategory TaxedCategory(TaxationMode withholdingMode = TaxationMode.Any)
        {
            var income = new IncomeTax { Name = "Income tax", Rates = new IncomeTaxSettings { Rate = 5 }, Ledgers = TaxLedgers("Income tax") };
            var vat = new ValueAddedTax { Name = "VAT", Rates = new ValueAddedTaxSettings { Rate = 10 }, Ledgers = TaxLedgers("VAT") };
            var withholding = new WithholdingTax { Name = "Withholding", Rates = new WithholdingTaxSettings { Rate = 2, Type = withholdingMode }, Ledgers = TaxLedgers("Withholding") };
            // Replaces any earlier list, so the activity applies exactly these three taxes.
            _books.Activity.AppliedTaxes = new List<TaxRate> { income, vat, withholding };
            var rule = new TaxRule
            {
                Name = "Supplies",
                IncomeTaxes = new HashSet<IncomeTaxRuleSettings> { new IncomeTaxRuleSettings { Tax = income } },
                ValueAddedTaxes = new HashSet<ValueAddedTax> { vat },
                WithholdingTaxes = new HashSet<WithholdingTax> { withholding }
            };
            // HasVat with VatRate 10 makes the gross amount hold VAT: a gross of 110 has a tax
            // base of 100, which gives income tax 5 and VAT 10.
            return _books.NewCategory("Supplies", new JournalCategorySettings { IsBookable = true, IsExpense = true, HasVat = true, VatRate = 10, ExpenseTaxRule = rule });
        }

        private static decimal Balance(string ledger)
        {
            // Single throws unless exactly one ledger in the store has this name.
            return EntityStore.Query<Ledger>().Single(i => i.Name == ledger).Balance;
        }

        [Fact]
        public void ANewExpenseIsOpenReceivedAndNumbered()
        {
            // A category without taxes, so the single item transfers the full 25.
            var expense = NewExpense(_books.NewCategory("Food"), 25);

            Assert.Equal(JournalStatus.Open, expense.Status.Status);
            Assert.NotNull(expense.Status.ReceivedDate);
            // The same numbering prefix that LedgerTests checks with the creation date and a
            // per-day counter.
            Assert.StartsWith("M-ZDG-", expense.MutationID);
            Assert.Equal(25, Assert.Single(expense.Expenses).TransferAmount);
            Assert.Equal("open", expense.GetStatus().Text);
        }

        [Fact]
        public void ApproveBooksTheTaxesOtherCostsLiabilitiesFeeAndReceipt()
        {
            var category = TaxedCategory();
            var shared = Books.NewLedger("Shared", expense: true);
            var owed = Books.NewLedger("Owed", liability: true);
            // 2.5% of the tax base of 100 gives 2.5, credited to Shared and debited to Owed.
            category.OtherCosts = new HashSet<JournalCategoryOtherCosts> { new JournalCategoryOtherCosts { Percentage = 2.5m, Ledger = shared, OffsetAccount = owed } };
            // The renderer writes the expense number as the file bytes. The last assertion uses
            // this to check that Approve stored the receipt rendered for this very expense.
            _books.Module.SetReceiptRenderer(e => new FileContent("receipt.pdf", Encoding.UTF8.GetBytes(e.MutationID)));
            var expense = NewExpense(category, 110, NewCreditor("Supplier"));
            // A liability of 20 settled with the expense; Payable ends at -20 and the 20 is part
            // of what the bank pays.
            expense.Liabilities = new HashSet<LiabilityExpense> { new LiabilityExpense { Liability = _books.Payable, Amount = 20 } };

            // The second argument, 3, is the bank fee booked to Fees.
            expense.Approve(_books.Bank, 3);

            // Withholding is 2% of the amount, 110; the taxes are worked out on the tax base, 100.
            Assert.Equal(107.8m, expense.Expenses.Single().TransferAmount);
            // Costs takes the item's transfer amount: 110 less 2.2 withheld.
            Assert.Equal(107.8m, _books.Costs.Balance);
            Assert.Equal(5, Balance("Income tax"));
            Assert.Equal(10, Balance("VAT"));
            Assert.Equal(2, Balance("Withholding"));
            Assert.Equal((2.5m, 2.5m), (shared.Credit, owed.Debit));
            Assert.Equal(-20, _books.Payable.Balance);
            Assert.Equal(3, _books.Fees.Balance);
            // Bank pays 107.8 for the item, 20 for the liability and 3 fee: 130.8 in all.
            Assert.Equal(-130.8m, _books.Bank.Balance);
            // The expense total is 107.8 plus the 20 liability; the fee of 3 is not part of it.
            Assert.Equal(127.8m, expense.TransferAmount);
            Assert.Equal(JournalStatus.Finalized, expense.Status.Status);
            Assert.Same(_books.Bank, expense.PaidWith);
            Assert.Equal(("receipt.pdf", expense.MutationID), (expense.Invoice.Filename, Encoding.UTF8.GetString(expense.Invoice.Read())));
        }

        [Fact]
        public void WithholdingOnlyForACreditorItCanApplyTo()
        {
            // Withholding is set for Personal creditors only and this creditor is a Company.
            // Nothing is withheld, so the full 110 is transferred.
            var expense = NewExpense(TaxedCategory(TaxationMode.Personal), 110, NewCreditor("Company"));

            expense.Approve(_books.Bank, 0);

            Assert.Equal(110, expense.TransferAmount);
            Assert.Equal(0, Balance("Withholding"));
        }

        [Fact]
        public void AnActivityWithoutAppliedTaxesWithholdsAndBooksNoTaxes()
        {
            var category = TaxedCategory();
            // Cleared after the category is built and before the expense is filed; the result is
            // neither withholding nor VAT.
            _books.Activity.AppliedTaxes = null;
            var expense = NewExpense(category, 110, NewCreditor("Supplier"));

            expense.Approve(_books.Bank, 0);

            Assert.Equal((110m, 0m), (expense.TransferAmount, Balance("VAT")));
        }

        [Fact]
        public void APayingLedgerWithoutSettingsWithholdsAndBooksTheTaxes()
        {
            // An asset ledger with no Settings; taxes are still withheld and booked as with the
            // bank: 107.8, 10 and 2.
            var safe = new Ledger { Name = "Safe", Type = new LedgerType { IsAsset = true } };
            EntityHelper.Save(safe);
            var expense = NewExpense(TaxedCategory(), 110, NewCreditor("Supplier"));

            expense.Approve(safe, 0);

            Assert.Equal((107.8m, 10m, 2m), (expense.TransferAmount, Balance("VAT"), Balance("Withholding")));
        }

        [Fact]
        public void ApproveWithWithholdingNeedsACreditorWithTaxInformation()
        {
            var category = TaxedCategory();
            var withoutCreditor = NewExpense(category, 110);
            // A null mode leaves this creditor without TaxationSettings.
            var withoutTaxNumber = NewExpense(category, 110, NewCreditor("Unknown", null));

            // One expense has no creditor and the other a creditor without tax settings; both
            // throw when withholding applies.
            Assert.Throws<ModelException>(() => withoutCreditor.Approve(_books.Bank, 0));
            Assert.Throws<ModelException>(() => withoutTaxNumber.Approve(_books.Bank, 0));

            // An ID card stands in for the tax number, so the same expense now finalizes.
            withoutTaxNumber.Creditor.IDCard = new IDCardInformation { HasIDCard = true };
            withoutTaxNumber.Approve(_books.Bank, 0);
            Assert.Equal(JournalStatus.Finalized, withoutTaxNumber.Status.Status);
        }

        [Fact]
        public void ProcessBooksToAccountsPayableAndApproveThenPaysIt()
        {
            var expense = NewExpense(_books.NewCategory("Food"), 100);
            var loan = Books.NewLedger("Loan", liability: true);
            expense.Liabilities = new HashSet<LiabilityExpense> { new LiabilityExpense { Liability = loan, Amount = 20 } };

            // Process books the cost into accounts payable. Costs is 100, Payable 120 as the item
            // plus the 20 loan, and Loan is -20.
            expense.Process();

            Assert.Equal(JournalStatus.Processing, expense.Status.Status);
            Assert.Equal((100m, 120m, -20m), (_books.Costs.Balance, _books.Payable.Balance, loan.Balance));

            // Approve then only pays the payable: Payable returns to 0 and Bank is -120. The fee
            // of 5 leaves Fees at 0 on this path.
            expense.Approve(_books.Bank, 5);

            Assert.Equal(JournalStatus.Finalized, expense.Status.Status);
            Assert.Equal((0m, -120m, 0m), (_books.Payable.Balance, _books.Bank.Balance, _books.Fees.Balance));
            Assert.Equal(new[] { ("Bank", "Accounts payable", 120m), ("Accounts payable", "Bank", 120m) }, expense.Mutations.Select(i => (i.From.Name, i.To.Name, i.Amount)));
            // A finalized expense rejects a second Approve, and the unchanged Bank balance shows
            // nothing more was booked.
            Assert.Throws<ModelException>(() => expense.Approve(_books.Bank, 5));
            Assert.Equal(-120m, _books.Bank.Balance);
        }

        [Fact]
        public void ABotExpenseRepliesOnApproveDeclineAndRefile()
        {
            var bot = new Model.Telegram.Bot { Name = "assistant", ApiKey = "key" };
            EntityHelper.Save(bot);
            var category = _books.NewCategory("Food");
            // Marks the expense as received by the bot with a message ID, so replies go to that
            // bot key and message.
            Expense FromBot(ICreditor creditor)
            {
                var expense = NewExpense(category, 40, creditor);
                expense.Status.ReceivedBy = bot;
                expense.Status.MessageID = "7@chat";
                return expense;
            }

            // Six calls give five replies. The first Refile, on a still open expense, sends
            // nothing. So texts[2] is the third Approve, texts[3] the Refile after it and texts[4]
            // the Decline.
            FromBot(null).Approve(_books.Bank, 0);
            FromBot(_books.Organisation).Approve(_books.Bank, 0);
            var refiled = FromBot(null);
            refiled.Refile();
            refiled.Approve(_books.Bank, 0);
            refiled.Refile();
            FromBot(null).Decline("No receipt");

            Assert.All(TelegramClient.Outbox, i => Assert.Equal(("key", "7@chat"), (i.ApiKey, i.MessageID)));
            var texts = TelegramClient.Outbox.Select(i => i.Text).ToList();
            Assert.Equal(5, texts.Count);
            // Without a creditor the reply names the paying ledger and not revenue. With the
            // organisation as creditor, texts[1] mentions revenue.
            Assert.Contains("Bank", texts[0]);
            Assert.DoesNotContain("revenue", texts[0]);
            Assert.Contains("revenue", texts[1]);
            Assert.Contains("again", texts[3]);
            Assert.Contains("No receipt", texts[4]);
        }

        [Fact]
        public void DeclineAndRefileRemoveTheBookings()
        {
            var category = _books.NewCategory("Food");
            var declined = NewExpense(category, 40);
            var refiled = NewExpense(category, 60);
            declined.Process();
            // One expense is left in processing and the other finalized, so both have bookings to
            // remove.
            refiled.Approve(_books.Bank, 0);

            declined.Decline("Duplicate");
            refiled.Refile();

            // Decline sets the amount to 0. Refile reopens the expense and clears PaidWith.
            // Neither leaves a ledger mutation in the store.
            Assert.Equal((JournalStatus.Declined, 0m), (declined.Status.Status, declined.Amount));
            Assert.Equal(JournalStatus.Open, refiled.Status.Status);
            Assert.Null(refiled.PaidWith);
            Assert.Empty(PocoStore.Query<LedgerMutation>());
            // With no creditor the text ends right after "from".
            Assert.Equal("Declined expense from ", declined.ToString());
        }

        [Fact]
        public void ToStringShowsTheAmountAndCategory()
        {
            var category = _books.NewCategory("Food");
            var expense = new Expense { Activity = _books.Activity, Declarer = new Person { Name = "Ann" } };
            EntityHelper.Save(expense);

            // Before any item the text names the declarer. One item shows the amount and category.
            // A second item makes it Multiple, even in the same category. C0 follows the current
            // culture.
            Assert.Equal("New expense filed by Ann", expense.ToString());
            expense.AddExpense(category, 12);
            Assert.Equal($"{12:C0} on Food", expense.ToString());
            expense.AddExpense(category, 3);
            Assert.Equal($"{15:C0} on Multiple", expense.ToString());
        }

        [Fact]
        public void OpenExpensesAreExportedPerCreditorWithTheirBankDetails()
        {
            var category = _books.NewCategory("Food");
            var supplier = NewCreditor("Supplier");
            supplier.BankInformation = new BankInformation { Bank = new Bank { Name = "First Bank" }, AccountName = "Supplier Ltd", AccountNumber = "123" };
            var even = NewCreditor("Even");
            // Supplier nets 100 and the processing -30 to 70. Even nets to 0 and gets no row. The
            // approved expense and the one without a creditor are left out too.
            NewExpense(category, 100, supplier);
            NewExpense(category, -30, supplier).Process();
            NewExpense(category, 50, even);
            NewExpense(category, -50, even);
            NewExpense(category, 80, NewCreditor("Paid")).Approve(_books.Bank, 0);
            NewExpense(category, 10);

            // The file's rows are split on CRLF below, after trimming the trailing line break.
            var file = Expense.ExportOpenGroupedByCreditor();

            Assert.Equal(new[]
            {
                "Creditor,Bank,AccountName,AccountNumber,TransferAmount",
                "Supplier,First Bank,Supplier Ltd,123,70"
            }, Encoding.UTF8.GetString(file.Content).Trim().Split("\r\n"));
        }

        [Fact]
        public void PeriodQueriesTakeProcessingAndFinalizedJournalsFromStartUpToEnd()
        {
            var other = new GeneralActivity { Name = "Other", OrganisationalUnit = new OrganisationalUnit { Organisation = new Organisation() } };
            EntityHelper.Save(other);
            // Builds bare journals with only a received date and a status, and no items.
            Expense ExpenseOn(DateTime received, JournalStatus status, GeneralActivity activity = null)
            {
                var expense = new Expense { Activity = activity ?? _books.Activity, Status = new JournalStatusSettings { ReceivedDate = received, Status = status } };
                EntityHelper.Save(expense);
                return expense;
            }
            Payment PaymentOn(DateTime received, JournalStatus status)
            {
                var payment = new Payment { Activity = _books.Activity, Status = new JournalStatusSettings { ReceivedDate = received, Status = status } };
                EntityHelper.Save(payment);
                return payment;
            }
            // Start is included and end left out: an expense received exactly at end is missing,
            // one received an hour before it is kept. Open and declined journals are left out as
            // well.
            var first = ExpenseOn(new DateTime(2024, 3, 1), JournalStatus.Finalized);
            var last = ExpenseOn(new DateTime(2024, 3, 31, 23, 0, 0), JournalStatus.Processing);
            ExpenseOn(new DateTime(2024, 3, 10), JournalStatus.Open);
            ExpenseOn(new DateTime(2024, 4, 1), JournalStatus.Finalized);
            var elsewhere = ExpenseOn(new DateTime(2024, 3, 10), JournalStatus.Finalized, other);
            var paid = PaymentOn(new DateTime(2024, 3, 31, 23, 0, 0), JournalStatus.Finalized);
            PaymentOn(new DateTime(2024, 3, 10), JournalStatus.Declined);
            PaymentOn(new DateTime(2024, 4, 1), JournalStatus.Processing);
            var start = new DateTime(2024, 3, 1);
            var end = new DateTime(2024, 4, 1);

            // The expected order is creation order, not date order: elsewhere, received mid-month,
            // comes last.
            Assert.Equal(new[] { first, last, elsewhere }, Expense.GetExpenses(start, end));
            // Filtering by organisation or activity keeps only journals under it; the other
            // activity sits under its own organisation.
            Assert.Equal(new[] { first, last }, Expense.GetExpenses(_books.Organisation, start, end));
            Assert.Equal(new[] { elsewhere }, Expense.GetExpenses(other, start, end));
            Assert.Equal(new[] { paid }, Payment.GetPayments(start, end));
            Assert.Equal(new[] { paid }, Payment.GetPayments(_books.Organisation, start, end));
            Assert.Equal(new[] { paid }, Payment.GetPayments(_books.Activity, start, end));
        }
    }
}

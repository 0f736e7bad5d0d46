/*
 * Builds small sets of finalized payments and expenses on a fresh Books fixture, asks Ledger for
 * the balance sheet and cash flow PDFs, and checks their rendered text. Pay and Spend record the
 * journal entries. Lines turns each PDF page back into text lines. Money builds the expected
 * amounts in whole-currency format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using UglyToad.PdfPig;
using Xunit;

namespace CALRIBEX.LANVARO.Meta.Tests
{
    public class SheetTests
    {
        private readonly Books _books = new Books();

        /// <summary>
        /// Each call saves one finalized payment on the fixture activity with a single item, so its
        /// received date decides which year the amount falls in.
        /// </summary>
        private void Pay(DateTime received, JournalCategory category, decimal amount)
        {
            var payment = new Payment
            {
                Activity = _books.Activity,
                Status = new JournalStatusSettings { ReceivedDate = received, Status = JournalStatus.Finalized },
                Payments = new HashSet<PaymentJournalItem> { new PaymentJournalItem { Category = category, ReceivedAmount = amount } }
            };
            EntityHelper.Save(payment);
        }

        /// <summary>
        /// The expense is saved before AddExpense adds the amount under the category. It is
        /// returned so a caller can attach more to it, as the balance sheet test does with a
        /// liability.
        /// </summary>
        private Expense Spend(DateTime received, JournalCategory category, decimal amount)
        {
            var expense = new Expense { Activity = _books.Activity, Status = new JournalStatusSettings { ReceivedDate = received, Status = JournalStatus.Finalized } };
            EntityHelper.Save(expense);
            expense.AddExpense(category, amount);
            return expense;
        }

        /// <summary>
        /// Words that share the same rounded bottom edge form one line. Lines run top to bottom
        /// because PDF y grows upward, and words in a line are joined left to right with single
        /// spaces. Two words whose bottoms round to different values land on separate lines.
        /// </summary>
        private static string[] Lines(FileContent file)
        {
            using (var document = PdfDocument.Open(file.Content))
            {
                return document.GetPages()
                    .SelectMany(page => page.GetWords().GroupBy(i => Math.Round(i.BoundingBox.Bottom)).OrderByDescending(i => i.Key))
                    .Select(line => string.Join(" ", line.OrderBy(i => i.BoundingBox.Left).Select(i => i.Text)))
                    .ToArray();
            }
        }

        /// <summary>
        /// Uses whole-currency format in the current culture, so the expected text follows whatever
        /// culture the test runs under.
        /// </summary>
        private static string Money(decimal amount)
        {
            return string.Format("{0:C0}", amount);
        }

        [Fact]
        public void BalanceSheetComparesTheYearWithTheYearBefore()
        {
            var rooms = _books.NewCategory("Rooms");
            var food = _books.NewCategory("Food");
            var tax = Books.NewLedger("Tourist tax", liability: true);
            tax.ExportSettings.IncludeInTaxReport = true;
            Pay(new DateTime(2024, 6, 1), rooms, 110);
            Pay(new DateTime(2023, 6, 1), rooms, 50);
            Spend(new DateTime(2024, 6, 2), food, 40).Liabilities = new HashSet<LiabilityExpense> { new LiabilityExpense { Liability = tax, Amount = 5 } };
            Spend(new DateTime(2023, 6, 2), food, 20);

            // Each row lists the 2023 amount first and the 2024 amount second: income reads 50
            // then 110, and expenses read 20 then 40.
            var file = Ledger.GetBalanceSheet(_books.Organisation, 2024);

            Assert.Equal("balancesheet.pdf", file.Name);
            var lines = Lines(file);
            Assert.Contains("Profit / Loss Statement 2024", lines);
            Assert.Contains($"Shop {Money(50)} {Money(110)}", lines);
            Assert.Contains($"Shop {Money(20)} {Money(40)}", lines);
            Assert.Contains($"Tourist tax {Money(0)} {Money(5)}", lines);
            // Net income is income less expenses less the tourist tax: 50 − 20 = 30 for 2023, and
            // 110 − 40 − 5 = 65 for 2024.
            Assert.Contains($"Net Income {Money(30)} {Money(65)}", lines);
        }

        [Fact]
        public void CashflowSheetCoversTheWholeYearUpTo31December()
        {
            var rooms = _books.NewCategory("Rooms");
            var food = _books.NewCategory("Food");
            Pay(new DateTime(2024, 1, 1), rooms, 100);
            // A payment at 18:00 on 31 December must still count, so the year has to end after its
            // last day and not at that day's midnight; the 1 January 2025 payment stays out.
            Pay(new DateTime(2024, 12, 31, 18, 0, 0), rooms, 50);
            Pay(new DateTime(2025, 1, 1), rooms, 1000);
            Spend(new DateTime(2024, 12, 31), food, 30);

            var file = Ledger.GetCashflowSheet(_books.Organisation, 2024);

            Assert.Equal("cashflowsheet.pdf", file.Name);
            var lines = Lines(file);
            // The two 2024 payments give 100 + 50 = 150, and the 1000 from 2025 is left out.
            Assert.Contains($"Rooms {Money(150)}", lines);
            Assert.Contains($"Food {Money(30)}", lines);
            // Net change is receipts less spending: 150 − 30 = 120.
            Assert.Contains($"Net Change {Money(120)}", lines);
        }
    }
}

/*
 * Records ledger corrections and activity journals on a fresh Books fixture, then checks the
 * statistics the mapping produces for the accountant profile from 1 to 3 March 2024. Find picks a
 * produced statistic by its title. DataSets flattens that statistic's data sets into label and
 * value pairs, so each assertion compares plain arrays. The three-day range gives one chart value
 * per day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALRIBEX.LANVARO.Mapping;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Statistics;
using Xunit;

namespace CALRIBEX.LANVARO.Meta.Tests
{
    public class StatisticsTests
    {
        /// <summary>
        /// Start and End are both included, which gives three daily buckets labeled 1, 2 and 3
        /// March.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2024, 3, 1);
        private static readonly DateTime End = new DateTime(2024, 3, 3);
        private readonly Books _books = new Books();

        /// <summary>
        /// Single throws when no statistic, or more than one, carries the title, so titles must
        /// stay unique within one result.
        /// </summary>
        private static Report Find(IList<ProducedStatistic> statistics, string title)
        {
            return statistics.Single(i => i.Content.Title == title).Report;
        }

        /// <summary>
        /// Each data set becomes its label paired with its values copied into an array.
        /// </summary>
        private static IEnumerable<(string, double[])> DataSets(Report report)
        {
            return report.DataSets.Select(i => (i.Label, i.Values.ToArray()));
        }

        [Fact]
        public void LedgerStatisticsShowTheBalanceAndTheAssetsAndLiabilitiesOverTime()
        {
            // Cash gains 100 on 1 March and Payable owes 30 from 2 March, so the balance comes to
            // 100 − 30 = 70.
            _books.Cash.FileAssetCorrection(true, Start, _books.Sales, 100, null);
            _books.Payable.FileLiabilityCorrection(true, Start.AddDays(1), _books.Costs, 30, null);

            var statistics = _books.Application.Mapping.Statistics.GetCollectionStatistics<Ledger>("accountant", Start, End);

            // The five statistics must arrive in this order of kinds.
            Assert.Equal(new[] { "kpi", "line-chart", "breakdown", "line-chart", "breakdown" }, statistics.Select(i => i.Content.Kind));
            Assert.Equal(70, Find(statistics, "Balance").TotalAmount);
            var assets = Find(statistics, "Assets");
            Assert.Equal(new[] { "1 March", "2 March", "3 March" }, assets.Labels);
            // The series is cumulative: the 100 from 1 March stays on each later day, and
            // liabilities read 0, 30, 30 because the 30 starts on 2 March.
            Assert.Equal(new[] { ("Assets", new[] { 100d, 100, 100 }) }, DataSets(assets));
            Assert.Equal(new[] { ("Liabilities", new[] { 0d, 30, 30 }) }, DataSets(Find(statistics, "Liabilities")));
            // A breakdown holds one value per category, in this order, and a category with nothing
            // in it shows 0.
            Assert.Equal(new[] { ("Bank", new[] { 0d }), ("Cash", new[] { 100d }), ("Receivables", new[] { 0d }) }, DataSets(Find(statistics, "Assets by category")));
            Assert.Equal(30, Find(statistics, "Liability by category").TotalAmount);
        }

        [Fact]
        public void ActivityStatisticsShowSalesExpensesTaxesAndProfit()
        {
            var taxLedger = Books.NewLedger("Income tax", liability: true);
            taxLedger.ExportSettings.IncludeInTaxReport = true;
            // A 10 percent income tax that posts to the tax ledger, with Costs as the offset
            // account.
            var tax = new IncomeTax { Name = "Income tax", Rates = new IncomeTaxSettings { Rate = 10 }, Ledgers = new TaxLedgerInformation { Ledger = taxLedger, OffsetAccount = _books.Costs } };
            _books.Activity.AppliedTaxes.Add(tax);
            // Rooms is income taxed with the tax included in the price, so the 110 received holds
            // 110 − 110 / 1.1 = 10 of tax.
            var rooms = _books.NewCategory("Rooms", new JournalCategorySettings { IsIncome = true, IncomeTaxRule = new TaxRule { IncomeTaxes = new HashSet<IncomeTaxRuleSettings> { new IncomeTaxRuleSettings { Tax = tax, PriceIncludedTax = true } } } });
            var payment = new Payment
            {
                Activity = _books.Activity,
                Status = new JournalStatusSettings { ReceivedDate = End, CompletedDate = End },
                Payments = new HashSet<PaymentJournalItem> { new PaymentJournalItem { Category = rooms, ReceivedAmount = 110, GrossAmount = 110 } }
            };
            EntityHelper.Save(payment);
            payment.Approve(_books.Bank);
            var expense = new Expense { Activity = _books.Activity, Status = new JournalStatusSettings { ReceivedDate = Start.AddDays(1) } };
            EntityHelper.Save(expense);
            expense.AddExpense(_books.NewCategory("Food"), 40);
            expense.Approve(_books.Bank, 0);
            // An activity with no journals, used to check how empty results are shown.
            var idle = new GeneralActivity { Name = "Idle", OrganisationalUnit = new OrganisationalUnit { Organisation = _books.Organisation } };
            EntityHelper.Save(idle);
            var statistics = _books.Application.Mapping.Statistics;

            var shop = statistics.GetInstanceStatistics("accountant", _books.Activity, Start, End);

            // The payment dated End lands in the third bucket, and the expense dated 2 March lands
            // in the second.
            Assert.Equal(new[] { ("Rooms", new[] { 0d, 0, 110 }) }, DataSets(Find(shop, "Sales")));
            Assert.Equal(new[] { ("Food", new[] { 0d, 40, 0 }) }, DataSets(Find(shop, "Expenses")));
            Assert.Equal(new[] { ("Income tax", new[] { 10d }) }, DataSets(Find(shop, "Taxes")));
            var profit = Find(shop, "Total profit breakdown");
            // The breakdown values are sales, expenses, taxes and profit, where profit is 110 − 40
            // − 10 = 60.
            Assert.Equal(new[] { 110d, 40, 10, 60 }, profit.DataSets.Select(i => i.Values.Single()));
            Assert.Equal(60, profit.TotalAmount);
            // With nothing recorded, the total label shows "-" instead of an amount.
            Assert.Equal("-", Find(statistics.GetInstanceStatistics("accountant", idle, Start, End), "Total profit breakdown").TotalAmountLabel);

            var performance = Find(statistics.GetCollectionStatistics<GeneralActivity>("accountant", Start, End), "Performance");
            // Performance lists the profit of each activity: Idle at 0 and Shop at 60.
            Assert.Equal(new[] { ("Idle", new[] { 0d }), ("Shop", new[] { 60d }) }, DataSets(performance));
        }
    }
}

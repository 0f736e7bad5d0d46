/*
 * Supplies statistics as three bar charts, for sales, expenses and taxes, followed by a profit
 * totals item. Each item draws on the report named by its generic argument, and the items are
 * added in the order of these calls.
 */
using CALRIBEX.LANVARO.Meta.Reporting;
using CALRIBEX.LANVARO.Statistics;
using System.Collections.Generic;

namespace CALRIBEX.LANVARO.Meta.Statistics
{
    public class GeneralActivityStatisticsGenerator : StatisticsProvider
    {
        public override IEnumerable<StatisticsContent> GetContent()
        {
            var builder = new StatisticsContentBuilder();

            builder
                .AddBarChart<SalesReport>("Sales")
                .AddBarChart<ExpenseReport>("Expenses")
                .AddBarChart<TaxReport>("Taxes")
                .AddTotals<ProfitReport>("Total profit breakdown");

            return builder.GetContent();
        }
    }
}

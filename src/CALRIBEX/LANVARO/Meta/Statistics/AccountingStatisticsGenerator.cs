/*
 * Supplies the accounting statistics: a Balance KPI, then a line chart and a category breakdown
 * for assets, then the same pair for liabilities. Each item takes its data from the report type
 * given as its generic argument.
 */
using CALRIBEX.LANVARO.Meta.Reporting;
using CALRIBEX.LANVARO.Statistics;
using System.Collections.Generic;

namespace CALRIBEX.LANVARO.Meta.Statistics
{
    public partial class AccountingStatisticsGenerator : StatisticsProvider
    {
        /// <summary>
        /// A new builder is created on every call, and the items are added in the order they are
        /// listed here.
        /// </summary>
        public override IEnumerable<StatisticsContent> GetContent()
        {
            var builder = new StatisticsContentBuilder();

            builder
                .AddKPI<BalanceReport>("Balance")
                .AddLineChart<AssetProgressReport>("Assets")
                .AddBreakdown<AssetReport>("Assets by category")
                .AddLineChart<LiabilityProgressReport>("Liabilities")
                .AddBreakdown<LiabilityReport>("Liability by category");

            return builder.GetContent();
        }
    }
}

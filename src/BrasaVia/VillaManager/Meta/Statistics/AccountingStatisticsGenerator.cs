/*
 * Builds an accounting statistics view from five entries: a balance KPI, plus a line chart and a
 * category breakdown for both assets and liabilities, all added to one builder and returned as its
 * content.
 */
using CALRIBEX.LANVARO.Statistics;
using System.Collections.Generic;

namespace BrasaVia.VillaManager.Meta.Statistics
{
    public class AccountingStatisticsGenerator : StatisticsProvider
    {
        public override IEnumerable<StatisticsContent> GetContent()
        {
            var builder = new StatisticsContentBuilder();

            // Each entry pairs a display title with a report key given as the second argument.
            builder
                .AddKPI("Balance", "balance-report")
                .AddLineChart("Assets", "assets-progress-report")
                .AddBreakdown("Assets by category", "assets-report")
                .AddLineChart("Liabilities", "liability-progress-report")
                .AddBreakdown("Liability by category", "liability-report");

            return builder.GetContent();
        }
    }
}

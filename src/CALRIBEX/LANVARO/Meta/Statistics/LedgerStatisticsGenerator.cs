/*
 * Provides one statistics entry: a doughnut chart built from AssetReport that shows its
 * "end-balance" metric, sorts by that metric and is labelled "Assets".
 */
using CALRIBEX.LANVARO.Model.Sales;
using CALRIBEX.LANVARO.Statistics;
using System.Collections.Generic;

namespace CALRIBEX.LANVARO.Meta.Statistics
{
    public class LedgerStatisticsGenerator : StatisticsProvider
    {
        public override IEnumerable<StatisticsContent> GetContent()
        {
            var builder = new StatisticsContentBuilder();
            builder.AddDoughnut<CALRIBEX.LANVARO.Meta.Reporting.AssetReport>()
                .SetMetrics("end-balance")
                .SetSortMetric("end-balance", true)
                .SetLabel("Assets");
            return builder.GetContent();
        }
    }
}

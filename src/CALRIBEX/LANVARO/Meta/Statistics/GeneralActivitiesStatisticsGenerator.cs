/*
 * Supplies statistics with a single item, a breakdown labelled Performance that takes its data
 * from the GeneralActivityPerformance report.
 */
using CALRIBEX.LANVARO.Meta.Reporting;
using CALRIBEX.LANVARO.Statistics;
using System.Collections.Generic;

namespace CALRIBEX.LANVARO.Meta.Statistics
{
    public class GeneralActivitiesStatisticsGenerator : StatisticsProvider
    {
        /// <summary>
        /// A new builder is made for each call, so this item is the only one in the returned
        /// content.
        /// </summary>
        public override IEnumerable<StatisticsContent> GetContent()
        {
            var builder = new StatisticsContentBuilder();

            builder
                .AddBreakdown<GeneralActivityPerformance>("Performance");

            return builder.GetContent();
        }
    }
}

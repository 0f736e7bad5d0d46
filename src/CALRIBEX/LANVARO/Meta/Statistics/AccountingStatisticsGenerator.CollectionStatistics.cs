using System.Collections.Generic;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Statistics;

namespace CALRIBEX.LANVARO.Meta.Statistics
{
    /// <summary>
    /// The aggregator statistics of the ledger statistics provider: always an empty list; the
    /// ledger statistics themselves come from GetContent.
    /// </summary>
    public partial class AccountingStatisticsGenerator : ICollectionStatisticsProvider
    {
        public List<ContentAggregatorStatistic> GetStatistics()
        {
            return new List<ContentAggregatorStatistic>();
        }
    }
}

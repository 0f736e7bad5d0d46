using System.Collections.Generic;
using CALRIBEX.LANVARO.Display;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Model.Party;
using CALRIBEX.LANVARO.Module.Content;
using CALRIBEX.LANVARO.Module.Widget;
using CALRIBEX.LANVARO.NetRequest;
using CALRIBEX.LANVARO.Control;
using CALRIBEX.LANVARO.Model.UI;
using CALRIBEX.LANVARO.Statistics;

namespace CALRIBEX.LANVARO.Meta.Statistics
{
    /// <summary>
    /// Registered as the collection statistics provider for ledgers; it always returns an empty
    /// list, so no ledger statistics are shown.
    /// </summary>
    public class AccountingStatisticsGenerator : ICollectionStatisticsProvider
    {
        public List<ContentAggregatorStatistic> GetStatistics()
        {
            List<ContentAggregatorStatistic> result = new List<ContentAggregatorStatistic>();

            // return result
            return result;
        }
    }
}

/*
 * Builds a one-figure net balance: every asset ledger's balance on the end day minus every
 * liability ledger's balance on that day. No data sets or labels are added, and the pointer, start
 * and channel are not used.
 */
using System;
using System.Linq;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Statistics;

namespace CALRIBEX.LANVARO.Meta.Reporting
{
    public class BalanceReport : IReportGenerator
    {
        public Report Generate(ContentPointer pointer, DateTime start, DateTime end, string channel)
        {
            Report report = new Report();
            report.ValueFormatString = "{0:C0}";

            var assets = EntityStore.Query<Ledger>().Where(i => i.Type.IsAsset).OrderBy(i => i.Name).ToList();
            var liabilities = EntityStore.Query<Ledger>().Where(i => i.Type.IsLiability).OrderBy(i => i.Name).ToList();

            // Ordering by name has no effect on these sums; balances are read for the end date
            // only.
            var assetTotal = assets.Sum(i => i.GetBalanceOnDay(end));
            var liabilityTotal = liabilities.Sum(i => i.GetBalanceOnDay(end));

            // Example: assets 5000 and 3000 with one liability of 2000 give a total of 8000 - 2000
            // = 6000.
            report.TotalAmount = (double)(assetTotal - liabilityTotal);

            return report;
        }
    }
}

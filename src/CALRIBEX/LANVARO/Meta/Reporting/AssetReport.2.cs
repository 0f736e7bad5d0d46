using System;
using System.Linq;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Statistics;

namespace CALRIBEX.LANVARO.Meta.Reporting
{
    public class AssetReport : IReportGenerator
    {
        public Report Generate(ContentPointer pointer, DateTime start, DateTime end, string channel)
        {
            Report report = new Report();
            report.ValueFormatString = "{0:C0}";

            // Only asset ledgers, sorted by name; each becomes a one-value data set holding its
            // balance on end.
            var assets = EntityStore.Query<Ledger>().Where(i => i.Type.IsAsset).OrderBy(i => i.Name);

            foreach (var asset in assets)
            {
                var dataSet = report.AddDataSet(asset.Name);
                var total = (double)asset.GetBalanceOnDay(end);
                dataSet.AddValue(total);
                report.TotalAmount += total;
            }

            return report;
        }
    }
}

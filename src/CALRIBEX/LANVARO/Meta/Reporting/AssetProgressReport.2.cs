using System;
using System.Collections.Generic;
using System.Linq;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Statistics;

namespace CALRIBEX.LANVARO.Meta.Reporting
{
    public class AssetProgressReport : IReportGenerator
    {
        public Report Generate(ContentPointer pointer, DateTime start, DateTime end, string channel)
        {
            Report report = new Report();
            report.ValueFormatString = "{0:C0}";

            // The query is not materialised, so each loop below runs it again.
            var assets = EntityStore.Query<Ledger>().Where(i => i.Type.IsAsset).OrderBy(i => i.Name);

            List<DateTime> days = new List<DateTime>();
            // One label and one day per calendar day, both ends included; if end is before start,
            // the chart is empty.
            for (DateTime day = start.Date; day <= end.Date; day = day.AddDays(1))
            {
                report.AddLabel(day.ToString("d MMMM"));
                days.Add(day.Date);
            }

            var dataSet = report.AddDataSet("Assets");
            foreach (var day in days)
            {
                decimal total = 0;
                foreach (var asset in assets)
                {
                    total += asset.GetBalanceOnDay(day);
                }
                dataSet.AddValue((double)total);
            }

            // The headline total is the asset balance on the end day, which matches the last point
            // of the chart.
            foreach (var asset in assets)
            {
                report.TotalAmount += (double)asset.GetBalanceOnDay(end);
            }

            return report;
        }
    }
}

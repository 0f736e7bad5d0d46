/*
 * Builds a one-series chart of the combined balance of all asset ledgers for each day from start
 * to end, labelled by day and month. The total is the summed asset balance on the end date.
 */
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
        #region IReportGenerator Members

        public Report Generate(ContentPointer pointer, DateTime start, DateTime end, String channel)
        {
            Report report = new Report();
            report.ValueFormatString = "{0:C0}";

            // Deferred query: it runs again for every day and for the final total.
            var ledgers = (from i in EntityStore.Query<Ledger>() where i.Type.IsAsset orderby i.Name select i);

            List<DateTime> days = new List<DateTime>();

            // One label and one value per day, both ends inclusive; if end is before start, the chart
            // is empty.
            for (var day = start.Date; day <= end.Date; day = day.AddDays(1))
            {
                report.AddLabel(day.ToString("d MMMM"));
                days.Add(day.Date);
            }

            var dataSet = report.AddDataSet("Assets");

            // Build the entire chart, zero filled
            foreach (var date in days)
            {
                decimal total = 0;


                foreach (var ledger in ledgers)
                {
                    // With n days and m asset ledgers this makes n × m balance lookups.
                    total += ledger.GetBalanceOnDay(date);
                }

                dataSet.AddValue((double)total);
            }

            foreach (var ledger in ledgers)
            {
                // The total is the balance at end, not a sum of the daily points.
                report.TotalAmount += (double)ledger.GetBalanceOnDay(end);
            }

            return report;
        }

        #endregion
    }
}

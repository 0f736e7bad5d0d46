/*
 * Charts the combined balance of all liability ledgers for each calendar day from start to end
 * inclusive, as one "Liabilities" data set with one value per day label. The total is the sum of
 * liability balances on the end date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Statistics;

namespace CALRIBEX.LANVARO.Meta.Reporting
{
    public class LiabilityProgressReport : IReportGenerator
    {
        public Report Generate(ContentPointer pointer, DateTime start, DateTime end, string channel)
        {
            Report report = new Report();
            report.ValueFormatString = "{0:C0}";

            // The query is not materialised, so it is enumerated again for each day and once more
            // for the total.
            var liabilities = EntityStore.Query<Ledger>().Where(i => i.Type.IsLiability).OrderBy(i => i.Name);

            List<DateTime> days = new List<DateTime>();
            // Both bounds are cut to their dates, so start 1 March 10:00 and end 3 March give
            // three labels: 1, 2 and 3 March. An end before start gives no labels and an empty
            // data set.
            for (DateTime day = start.Date; day <= end.Date; day = day.AddDays(1))
            {
                report.AddLabel(day.ToString("d MMMM"));
                days.Add(day.Date);
            }

            var dataSet = report.AddDataSet("Liabilities");
            foreach (var day in days)
            {
                decimal total = 0;
                foreach (var liability in liabilities)
                {
                    total += liability.GetBalanceOnDay(day);
                }
                dataSet.AddValue((double)total);
            }

            foreach (var liability in liabilities)
            {
                // The total is computed separately from the daily values, using end with its time
                // component rather than end.Date.
                report.TotalAmount += (double)liability.GetBalanceOnDay(end);
            }

            return report;
        }
    }
}

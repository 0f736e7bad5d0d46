/*
 * Compares the profit of every general activity over the date range, with one data set per
 * activity, ordered by name and holding a single value. The total is the sum of those profits. The
 * content pointer and channel are not used.
 */
using System;
using System.Linq;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Statistics;

namespace CALRIBEX.LANVARO.Meta.Reporting
{
    internal class GeneralActivityPerformance : IReportGenerator
    {
        #region IReportGenerator Members

        public Report Generate(ContentPointer contentPointer, DateTime start, DateTime end, string channel)
        {
            Report report = new Report();
            report.ValueFormatString = "{0:C0}";

            foreach (var generalActivity in EntityStore.Query<GeneralActivity>().OrderBy(i => i.Name))
            {
                var profit = (double)AccountingStatistics.GetTotalProfits(generalActivity, start, end);
                // Losses are negative and lower the total, so activities of 500 and -200 give 300.
                report.TotalAmount += profit;
                report.AddDataSet(generalActivity.Name).AddValue(profit);
            }

            return report;
        }

        #endregion
    }
}

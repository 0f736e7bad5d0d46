/*
 * Charts one general activity's payments per period, with one data set per income category and one
 * label per period. AccountingStatistics.GetPaymentsByPeriod supplies a map from period to
 * category amounts. The report total is the sum of every amount across all periods and categories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Statistics;

namespace CALRIBEX.LANVARO.Meta.Reporting
{
    public class SalesReport : IReportGenerator
    {
        public Report Generate(ContentPointer pointer, DateTime start, DateTime end, string channel)
        {
            Report report = new Report();
            report.ValueFormatString = "{0:C0}";

            var generalActivity = EntityStore.Load<GeneralActivity>(pointer.Identifier);

            var incomesPerCategory = AccountingStatistics.GetPaymentsByPeriod(generalActivity, start, end);

            Dictionary<JournalCategory, ReportDataSet> categoryDataSets = new Dictionary<JournalCategory, ReportDataSet>();
            
            // Categories are gathered from all periods, de-duplicated and sorted by name before
            // any value is added, so the series order is fixed and Dictionary.Add never meets a
            // duplicate key.
            foreach (var category in incomesPerCategory.SelectMany(i => i.Value.Keys).Distinct().OrderBy(i => i.Name))
            {
                categoryDataSets.Add(category, report.AddDataSet(category.Name));
            }
            
            foreach (var period in incomesPerCategory)
            {
                // Labels follow the period order returned by the statistics call, formatted as day
                // and month name.
                report.AddLabel(period.Key.ToString("d MMMM"));

                // Every period holds each category of the range, at zero where it had no income,
                // so each data set gets one value per label.
                foreach (var categoryResult in period.Value)
                {
                    categoryDataSets[categoryResult.Key].AddValue((double)categoryResult.Value);
                    // Example: category amounts 200 and 300 in one period and 100 in the next give
                    // a total of 600.
                    report.TotalAmount += (double)categoryResult.Value;
                }
            }

            return report;
        }
    }
}

/*
 * Charts one general activity's expenses per period, with one data set per expense category and
 * one label per period. AccountingStatistics.GetExpensesByPeriod supplies a map from period to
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
    public class ExpenseReport : IReportGenerator
    {
        public Report Generate(ContentPointer contentPointer, DateTime start, DateTime end, string channel)
        {
            Report report = new Report();
            report.ValueFormatString = "{0:C0}";

            // The activity is loaded by the pointer's identifier.
            var generalActivity = EntityStore.Load<GeneralActivity>(contentPointer.Identifier);

            var expensesPerCategory = AccountingStatistics.GetExpensesByPeriod(generalActivity, start, end);

            Dictionary<JournalCategory, ReportDataSet> categoryDataSets = new Dictionary<JournalCategory, ReportDataSet>();

            // Data sets are created up front, one per distinct category seen in any period, sorted
            // by name. This fixes the series order before any value is added, and Distinct keeps
            // Dictionary.Add from meeting a duplicate key.
            foreach (var category in expensesPerCategory.SelectMany(i => i.Value.Keys).Distinct().OrderBy(i => i.Name))
            {
                categoryDataSets.Add(category, report.AddDataSet(category.Name));
            }

            foreach (var period in expensesPerCategory)
            {
                // Labels follow the period order returned by the statistics call, formatted as day
                // and month name.
                report.AddLabel(period.Key.ToString("d MMMM"));

                // Every period holds each category of the range, at zero where it had no
                // expenses, so each data set gets one value per label.
                foreach (var categoryResult in period.Value)
                {
                    categoryDataSets[categoryResult.Key].AddValue((double)categoryResult.Value);
                    // Example: two periods with 100 and 50 across categories give a total of 150.
                    report.TotalAmount += (double)categoryResult.Value;
                }
            }

            return report;
        }
    }
}

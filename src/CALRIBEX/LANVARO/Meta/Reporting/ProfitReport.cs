/*
 * Summarises one general activity over the range as four fixed data sets: revenue, expenses, taxes
 * and profit, in that order. The total shows the profit only when there was revenue.
 */
using System;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Statistics;

namespace CALRIBEX.LANVARO.Meta.Reporting
{
    public class ProfitReport : IReportGenerator
    {

        public Report Generate(ContentPointer contentPointer, DateTime start, DateTime end, string channel)
        {
            Report report = new Report();
            report.ValueFormatString = "{0:C0}";

            var generalActivity = EntityStore.Load<GeneralActivity>(contentPointer.Identifier);

            decimal revenue = AccountingStatistics.GetTotalPayments(generalActivity, start, end);
            decimal expenses = AccountingStatistics.GetTotalExpenses(generalActivity, start, end);
            decimal taxes = AccountingStatistics.GetTotalTaxes(generalActivity, start, end);

            // Example: revenue 1000, expenses 600 and taxes 100 give a profit of 300.
            decimal profit = revenue  - expenses - taxes;

            report.AddDataSet("Total revenue").AddValue((double)revenue);
            report.AddDataSet("Total expenses").AddValue((double)expenses);
            report.AddDataSet("Total taxes").AddValue((double)taxes);
            report.AddDataSet("Profit").AddValue((double)profit);

            // With zero or negative revenue the total is shown as "-" even if expenses exist, but
            // all four data sets are still added.
            if (revenue > 0)
            {
                report.TotalAmount = (double)profit;
            }
            else
            {
                report.TotalAmountLabel = "-";
            }

            return report;
        }
    }
}

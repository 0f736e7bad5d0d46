/*
 * Lists the taxes of one general activity over the date range, one data set per tax key sorted by
 * name, each holding that key's amount. The total is the sum of all amounts.
 */
using System;
using System.Linq;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Statistics;

namespace CALRIBEX.LANVARO.Meta.Reporting
{
    public class TaxReport : IReportGenerator
    {

        public Report Generate(ContentPointer contentPointer, DateTime start, DateTime end, string channel)
        {
            // The activity is loaded by the pointer's identifier and passed straight to the tax
            // aggregation.
            var result = AccountingStatistics.GetTaxesForPeriod(EntityStore.Load<GeneralActivity>(contentPointer.Identifier), start, end);

            Report report = new Report();
            report.ValueFormatString = "{0:C0}";

            foreach (var tax in result.OrderBy(i => i.Key.Name))
            {
                report.AddDataSet(tax.Key.Name).AddValue((double)tax.Value);
                // Example: tax amounts of 210 and 90 give a total of 300.
                report.TotalAmount += (double)tax.Value;
            }

            return report;
        }
    }
}

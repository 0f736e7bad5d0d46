/*
 * Lists each liability ledger, ordered by name, as its own data set holding its balance on the end
 * date, and totals those balances. Start, pointer and channel are not used.
 */
using System;
using System.Linq;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Statistics;

namespace CALRIBEX.LANVARO.Meta.Reporting
{
    public class LiabilityReport : IReportGenerator
    {
        public Report Generate(ContentPointer pointer, DateTime start, DateTime end, string channel)
        {
            Report report = new Report();
            report.ValueFormatString = "{0:C0}";

            var liabilities = EntityStore.Query<Ledger>().Where(i => i.Type.IsLiability).OrderBy(i => i.Name);

            foreach (var liability in liabilities)
            {
                var dataSet = report.AddDataSet(liability.Name);
                var balance = (double)liability.GetBalanceOnDay(end);
                dataSet.AddValue(balance);
                // Example: liabilities of 1200 and 800 give a total of 2000.
                report.TotalAmount += balance;
            }

            return report;
        }
    }
}

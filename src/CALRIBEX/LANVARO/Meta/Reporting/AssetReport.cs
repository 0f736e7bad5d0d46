/*
 * Reports each asset ledger, ordered by name, as its own data set holding one value: its balance
 * on the end date. The total is the sum of those balances, and the start date is not used.
 */
using System;
using System.Linq;

using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;

using CALRIBEX.LANVARO.Statistics;

namespace CALRIBEX.LANVARO.Meta.Reporting
{
    public class AssetReport : IReportGenerator
    {
        #region IReportGenerator Members

        public Report Generate(ContentPointer pointer, DateTime start, DateTime end, String channel)
        {
            Report report = new Report();
            report.ValueFormatString = "{0:C0}";

            var ledgers = (from i in EntityStore.Query<Ledger>() where i.Type.IsAsset orderby i.Name select i);

            foreach ( var ledger in ledgers )
            {
                var dataSet = report.AddDataSet(ledger.Name);

                // The decimal balance is cast to double for the chart value and the running total.
                var balance = (double)ledger.GetBalanceOnDay(end);
                dataSet.AddValue(balance);
                report.TotalAmount += balance;
            }

            return report;
        }

        #endregion
    }
}

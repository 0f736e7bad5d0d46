/*
 * Builds a daily line chart of total asset balance, total liability balance and their difference
 * from the filter start date to the end date. Non-archived asset and liability ledgers are loaded
 * once, then each report row sums their balances on one day. The three resulting lists line up
 * with the rows by index. Start and End must both have values, because .Value is read directly.
 */
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Model.Sales;
using CALRIBEX.LANVARO.Statistics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALRIBEX.LANVARO.Meta.Reporting
{
    public class FinancialProgressReport : IReportGenerator
    {
        public void Generate(Report report, ReportGeneratorFilters filters)
        {
            report.Visualization = "line-chart";

            report.AddTimeDimension(filters.Start.Value, filters.End.Value);

            var assets = EntityStore.Query<Ledger>()
                .Where(i => !i.Settings.IsArchived
                    && i.Type.IsAsset)
                .ToList();
            var liabilities = EntityStore.Query<Ledger>()
                .Where(i => !i.Settings.IsArchived
                    && i.Type.IsLiability)
                .ToList();

            var assetBalances = new List<double>();
            var liabilitiesBalances = new List<double>();
            var netWorths = new List<double>();

            // The loop runs over report.Rows, so row index i stands for the day Start plus i.
            for (var i = 0; i < report.Rows.Count; i++)
            {
                // The time of day is dropped, so a Start of the 3rd at 14:00 gives the 5th for i =
                // 2.
                var day = filters.Start.Value.Date.AddDays(i);

                var assetBalance = assets.Count() > 0 ?
                    assets.Sum(j => (double)j.GetBalanceOnDay(day))
                    : 0;

                var liabilitiesBalance = liabilities.Count() > 0 ?
                    liabilities.Sum(j => (double)j.GetBalanceOnDay(day))
                    : 0;

                assetBalances.Add(assetBalance);
                liabilitiesBalances.Add(liabilitiesBalance);
                // The liability total is subtracted as returned, so 1000 in assets and 400 in
                // liabilities gives 600.
                netWorths.Add(assetBalance - liabilitiesBalance);
            }

            report.AddMetric("assets", "Assets", assetBalances, "{0:C0}");
            report.AddMetric("liabilities", "Liabilities", liabilitiesBalances, "{0:C0}");
            report.AddMetric("balance", "Balance", netWorths, "{0:C0}");
        }
    }
}

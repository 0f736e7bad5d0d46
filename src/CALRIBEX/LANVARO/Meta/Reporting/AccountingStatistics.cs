/*
 * Computes accounting figures for one activity over a day range: per-day, per-category totals of
 * net expenses, gross expenses and received payments, per-ledger tax totals, and a profit figure
 * built from them. Each by-period method filters its source records by activity and received date,
 * walks every day from start to end inclusive, and fills a zero for any category with nothing on
 * that day. The single-number totals flatten those dictionaries. Profit calls the payment, expense
 * and tax totals in turn and subtracts the last two from the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;

namespace CALRIBEX.LANVARO.Meta.Reporting
{
    public static class AccountingStatistics
    {
        /// <summary>
        /// Example: payments 1000, expenses 300 and taxes 150 give a profit of 550. Each of the
        /// three calls queries its store again.
        /// </summary>
        public static decimal GetTotalProfits(GeneralActivity activity, DateTime start, DateTime end)
        {
            var payments = GetTotalPayments(activity, start, end);
            var expenses = GetTotalExpenses(activity, start, end);
            var taxes = GetTotalTaxes(activity, start, end);

            return payments - expenses - taxes;
        }

        public static decimal GetTotalTaxes(GeneralActivity activity, DateTime start, DateTime end)
        {
            // Only ledgers with a positive total appear in the dictionary, so zero or negative
            // ledgers add nothing here.
            return GetTaxesForPeriod(activity, start, end).Sum(i=>i.Value);
        }

        public static decimal GetTotalExpenses(GeneralActivity activity, DateTime start, DateTime end)
        {
            // Flattens days and categories. This uses the TransferAmount sums, not the Amount sums
            // of the gross overview.
            return GetExpensesByPeriod(activity, start, end).SelectMany(i => i.Value).Sum(i=>i.Value);
        }

        public static decimal GetTotalPayments(GeneralActivity activity, DateTime start, DateTime end)
        {
            // Flattens days and categories and sums ReceivedAmount.
            return GetPaymentsByPeriod(activity, start, end).SelectMany(i => i.Value).Sum(i => i.Value);
        }

        /// <summary>
        /// Returns a total overview of the expenses by period. Note that the days without any expenses are still recorded and given
        /// the value zero.
        /// </summary>
        public static Dictionary<DateTime, Dictionary<JournalCategory, decimal>> GetExpensesByPeriod(GeneralActivity activity, DateTime start, DateTime end)
        {
            // ReceivedDate.Value throws for an expense without a received date, so every expense
            // for this activity must have one. Expenses whose creditor is the activity's own
            // organisation are excluded. The ordering does not change any sum.
            var expenses = Expense.GetExpenses().Where(i => i.Activity == activity && i.Status.ReceivedDate.Value.Date >= start && i.Status.ReceivedDate.Value.Date <= end.Date).OrderBy(i => i.Status.ReceivedDate).ToList().Where(i => i.Creditor != activity.OrganisationalUnit.Organisation).ToList();
            // Categories are collected over the whole range, so every day's dictionary has the
            // same keys. The query is lazy and is re-evaluated for each day.
            var categories = expenses.SelectMany(i => i.Expenses).Select(i => i.Category).Distinct();
            var totals = new Dictionary<DateTime, Dictionary<JournalCategory, decimal>>();

            // One key per day, both ends inclusive: start 1 March and end 3 March give three keys.
            // If end is before start, the result is empty.
            var currentDate = start.Date;
            while (currentDate <= end.Date)
            {
                var categoryTotals = new Dictionary<JournalCategory, decimal>();
                totals.Add(currentDate.Date, categoryTotals);

                // Lazy query: it is enumerated again by Count and by Sum for every category.
                var entries = expenses.Where(i => i.Status.ReceivedDate.Value.Date == currentDate.Date).SelectMany(i => i.Expenses);

                foreach (var category in categories)
                {
                    var categoryItems = entries.Where(i => i.Category == category);

                    decimal sum = 0;
                    // Sum over an empty sequence is already 0, so the guard only skips a second
                    // enumeration.
                    if (categoryItems.Count() > 0)
                    {
                        sum = categoryItems.Sum(i => i.TransferAmount);
                    }

                    // A category with no entries that day still gets a zero.
                    categoryTotals.Add(category, sum);
                }                

                currentDate = currentDate.AddDays(1);
            }

            return totals;
        }

        /// <summary>
        /// Returns a total overview of the gross expenses by period. Note that the days without any expenses are still recorded and given
        /// the value zero.
        /// </summary>
        public static Dictionary<DateTime, Dictionary<JournalCategory, decimal>> GetGrossExpensesByPeriod(GeneralActivity activity, DateTime start, DateTime end)
        {
            // Same filtering as the net overview, including the exclusion of the activity's own
            // organisation as creditor. Only the summed field differs.
            var expenses = Expense.GetExpenses().Where(i => i.Activity == activity && i.Status.ReceivedDate.Value.Date >= start && i.Status.ReceivedDate.Value.Date <= end.Date).OrderBy(i => i.Status.ReceivedDate).ToList().Where(i=> i.Creditor != activity.OrganisationalUnit.Organisation).ToList();
            var categories = expenses.SelectMany(i => i.Expenses).Select(i => i.Category).Distinct();
            var totals = new Dictionary<DateTime, Dictionary<JournalCategory, decimal>>();

            var currentDate = start.Date;
            while (currentDate <= end.Date)
            {
                var categoryTotals = new Dictionary<JournalCategory, decimal>();
                totals.Add(currentDate.Date, categoryTotals);

                var entries = expenses.Where(i => i.Status.ReceivedDate.Value.Date == currentDate.Date).SelectMany(i => i.Expenses);

                foreach (var category in categories)
                {
                    var categoryItems = entries.Where(i => i.Category == category);

                    decimal sum = 0;
                    if (categoryItems.Count() > 0)
                    {
                        // Amount, where the net overview sums TransferAmount.
                        sum = categoryItems.Sum(i => i.Amount);
                    }

                    categoryTotals.Add(category, sum);
                }

                currentDate = currentDate.AddDays(1);
            }

            return totals;
        }

        /// <summary>
        /// Returns a total overview of the payments by period. Note that the days without any payments are still recorded and given
        /// the value zero.
        /// </summary>
        public static Dictionary<DateTime, Dictionary<JournalCategory, decimal>> GetPaymentsByPeriod(GeneralActivity activity, DateTime start, DateTime end)
        {
            // No creditor filter here, unlike the expense overviews. Payments must have a received
            // date.
            var payments = Payment.GetPayments().Where(i => i.Activity == activity && i.Status.ReceivedDate.Value.Date >= start && i.Status.ReceivedDate.Value.Date <= end.Date).OrderBy(i => i.Status.ReceivedDate).ToList();
            var categories = payments.SelectMany(i => i.Payments).Select(i => i.Category).Distinct();
            var totals = new Dictionary<DateTime, Dictionary<JournalCategory, decimal>>();

            var currentDate = start.Date;
            while (currentDate <= end.Date)
            {
                var categoryTotals = new Dictionary<JournalCategory, decimal>();
                totals.Add(currentDate.Date, categoryTotals);

                var entries = payments.Where(i => i.Status.ReceivedDate.Value.Date == currentDate.Date).SelectMany(i => i.Payments);

                foreach (var category in categories)
                {
                    var categoryItems = entries.Where(i => i.Category == category);

                    decimal sum = 0;
                    if (categoryItems.Count() > 0)
                    {
                        // ReceivedAmount is summed per category and day.
                        sum = categoryItems.Sum(i => i.ReceivedAmount);
                    }

                    categoryTotals.Add(category, sum);
                }

                currentDate = currentDate.AddDays(1);
            }

            return totals;
        }

        /// <summary>
        /// Returns a total sum of taxes by ledger
        /// </summary>
        public static Dictionary<Ledger, decimal> GetTaxesForPeriod(GeneralActivity activity, DateTime start, DateTime end)
        {
            Dictionary<Ledger, decimal> tax = new Dictionary<Ledger, decimal>();

            // Only ledgers flagged for the tax report are considered.
            foreach (var ledger in EntityStore.Query<Ledger>().Where(i=>i.ExportSettings.IncludeInTaxReport))
            {
                // The end date is inclusive, as in the payment and expense overviews, so mutations
                // filed on the end day are in the taxes that profit subtracts.
                var mutations = PocoStore.Query<LedgerMutation>().Where(i=>i.FiledDate.Date >= start && i.FiledDate.Date <= end.Date && i.Ledger == ledger && i.Origin.Activity == activity).ToList();
                // Mutations whose origin is neither a payment nor an expense are ignored.
                var payments = mutations.Where(i => i.Origin is Payment);
                var expenses = mutations.Where(i => i.Origin is Expense);

                decimal total= 0;

                if (payments.Count() >0)
                {
                    // Credit is summed for both origins, and payments and expenses add to the same
                    // total.
                    total += payments.Sum(i => i.Credit);
                }

                if (expenses.Count() > 0)
                {
                    total += expenses.Sum(i => i.Credit);
                }

                // A ledger whose credits total zero or less gets no key. A missing key therefore
                // means no tax for that ledger.
                if (total > 0)
                {
                    tax.Add(ledger, total);
                }
            }

            return tax;
        }
    }
}

/*
 * Builds a two-year profit and loss document for one organisation and returns it as bytes. The
 * constructor fixes the selected calendar year and the year before it as UTC ranges. Render lays
 * out a cover page, then fills a second page with revenue, expense and tax tables. Each of those
 * three methods filters records by organisation, groups them by activity or ledger, sums each year
 * and passes both year totals back through out parameters. Render must call all three before
 * RenderTotals, because the net income figures are built only from those returned totals.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Processing.Document;
using CALRIBEX.LANVARO.Processing.Document.Controls;

using Document = CALRIBEX.LANVARO.Processing.Document.Document;
using Control = CALRIBEX.LANVARO.Processing.Document.Controls.Control;
using CALRIBEX.LANVARO;

namespace CALRIBEX.LANVARO.Meta.Module.Accounting
{
	public class BalanceSheetReport
	{
		/// <summary>
		/// Compared with == against each record's Activity.OrganisationalUnit.Organisation, so only
		/// records belonging to this organisation are counted.
		/// </summary>
		private IDebitor _organisation;

		private DateTime _start;
		private DateTime _end;

		private DateTime _previousStart;
		private DateTime _previousEnd;

		public BalanceSheetReport(IDebitor organisation, int year)
		{
			_organisation = organisation;

			// The range runs from the first instant of the year to the first instant of the next
			// year. For example, year 2024 gives 2024-01-01 to 2025-01-01 UTC.
			_start = new DateTime(year, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			_end = new DateTime(year + 1, 1, 1, 0, 0, 0, DateTimeKind.Utc);

			// The previous period is the same range shifted back one year. For 2024 that is
			// 2023-01-01 to 2024-01-01, which CreateTable uses for the first amount column.
			_previousStart = _start.AddYears(-1);
			_previousEnd = _end.AddYears(-1);
		}

		private void RenderRevenue(Control container, out decimal totalAmount, out decimal previousTotalAmount)
		{
			// Grab payments
			var previousPayments = Payment.GetPayments(_previousStart, _previousEnd).Where(i => i.Activity.OrganisationalUnit.Organisation == _organisation);
			// Both queries are deferred. They are enumerated again for the activity list and for
			// each per-activity filter in the loop.
			var payments = Payment.GetPayments(_start, _end).Where(i => i.Activity.OrganisationalUnit.Organisation == _organisation);

			totalAmount = 0;
			previousTotalAmount = 0;

			var activities = new List<GeneralActivity>();

			// Collect a list of all activities
			activities.AddRange(payments.Select(i => i.Activity).Distinct());
			// An activity with payments in both years is added twice here. The Distinct in the
			// loop header reduces it to a single row.
			activities.AddRange(previousPayments.Select(i => i.Activity).Distinct());

			var table = CreateTable("Revenue");

			container.Controls.Add(table);

			// Ordering by name gives a stable alphabetical row order in both year columns.
			foreach (var activity in activities.Distinct().OrderBy(i => i.Name))
			{
				TableRow row = table.AddRow();

				var previousActivityPayments = previousPayments.Where(i => i.Activity == activity).ToList();
				var activityPayments = payments.Where(i => i.Activity == activity).ToList();

				decimal amount = 0;
				decimal previousAmount = 0;

				if (previousActivityPayments.Count() > 0)
					previousAmount = previousActivityPayments.SelectMany(i => i.Payments).Sum(i => i.ReceivedAmount);

				if (activityPayments.Count() > 0)
					amount = activityPayments.SelectMany(i => i.Payments).Sum(i => i.ReceivedAmount);

				// Cells are written only when at least one year is positive. The amounts are still
				// added to the totals below, so a negative or zero activity still affects the
				// Total row.
				if (amount > 0 || previousAmount > 0)
				{
					row.AddCell(activity.Name);
					// The cell order is previous year, then current year, which matches the header
					// order set in CreateTable. {0:C0} formats the amount as currency with no
					// decimals in the current culture.
					row.AddCell(String.Format("{0:C0}", previousAmount)).Style.SetHorizontalAlign(HorizontalAlign.Right);
					row.AddCell(String.Format("{0:C0}", amount)).Style.SetHorizontalAlign(HorizontalAlign.Right);
				}

				// Calculate the total amount
				previousTotalAmount += previousAmount;
				totalAmount += amount;
			}

			TableRow totalRow = table.AddRow();

			// The Total row is set apart by a thin top border, bold coloured text and a white
			// background that overrides the alternating row colours.
			totalRow.Style.Border.Top.FromPoints(0.1f);

			totalRow.Style.Font.SetStyle(FontStyle.Bold);
			totalRow.Style.Font.SetColor("#E94B58");
			totalRow.Style.SetBackgroundColor("#ffffff");

			totalRow.AddCell("Total");
			totalRow.AddCell(String.Format("{0:C0}", previousTotalAmount)).Style.SetHorizontalAlign(HorizontalAlign.Right);
			totalRow.AddCell(String.Format("{0:C0}", totalAmount)).Style.SetHorizontalAlign(HorizontalAlign.Right);
		}

		/// <summary>
		/// Works like RenderRevenue but sums TransferAmount over expenses.
		/// </summary>
		private void RenderExpenses(Control container, out decimal totalAmount, out decimal previousTotalAmount)
		{
			// Grab expenses
			var expenses = Expense.GetExpenses(_start, _end).Where(i => i.Activity.OrganisationalUnit.Organisation == _organisation);
			// These queries are enumerated several times, like the payment queries in
			// RenderRevenue.
			var previousExpenses = Expense.GetExpenses(_previousStart, _previousEnd).Where(i => i.Activity.OrganisationalUnit.Organisation == _organisation);

			totalAmount = 0;
			previousTotalAmount = 0;

			Table table = CreateTable("Expenses");

			container.Controls.Add(table);

			var activities = new List<GeneralActivity>();

			// Collect a list of all activities
			activities.AddRange(expenses.Select(i => i.Activity).Distinct());
			activities.AddRange(previousExpenses.Select(i => i.Activity).Distinct());

			foreach (var activity in activities.Distinct().OrderBy(i => i.Name))
			{
				TableRow row = table.AddRow();

				decimal amount = 0;
				decimal previousAmount = 0;

				var previousActivityExpenses = previousExpenses.Where(i => i.Activity == activity).ToList();
				var activityExpenses = expenses.Where(i => i.Activity == activity).ToList();

				if (previousActivityExpenses.Count() > 0)
					previousAmount = previousActivityExpenses.SelectMany(i => i.Expenses).Sum(i => i.TransferAmount);

				if (activityExpenses.Count() > 0)
					amount = activityExpenses.SelectMany(i => i.Expenses).Sum(i => i.TransferAmount);

				// As in RenderRevenue, rows are filled only for positive amounts, but every amount
				// still feeds the totals.
				if (amount > 0 || previousAmount > 0)
				{
					row.AddCell(activity.Name);
					row.AddCell(String.Format("{0:C0}", previousAmount)).Style.SetHorizontalAlign(HorizontalAlign.Right);
					row.AddCell(String.Format("{0:C0}", amount)).Style.SetHorizontalAlign(HorizontalAlign.Right);
				}

				// Calculate total amount
				totalAmount += amount;
				previousTotalAmount += previousAmount;
			}

			// Add totals row
			TableRow totalRow = table.AddRow();

			totalRow.Style.Border.Top.FromPoints(0.1f);

			totalRow.Style.Font.SetStyle(FontStyle.Bold);
			totalRow.Style.Font.SetColor("#E94B58");
			totalRow.Style.SetBackgroundColor("#ffffff");

			totalRow.AddCell("Total");
			totalRow.AddCell(String.Format("{0:C0}", previousTotalAmount)).Style.SetHorizontalAlign(HorizontalAlign.Right);
			totalRow.AddCell(String.Format("{0:C0}", totalAmount)).Style.SetHorizontalAlign(HorizontalAlign.Right);
		}

		private void RenderTaxes(Control container, out decimal totalAmount, out decimal previousTotalAmount)
		{
			totalAmount = 0;
			previousTotalAmount = 0;

			Table table = CreateTable("Taxes");

			container.Controls.Add(table);

			// Grab expenses
			var liabilities = Expense.GetExpenses(_start, _end)
				.Where(i => i.Activity.OrganisationalUnit.Organisation == _organisation)
				.ToList()
				.SelectMany(i => i.Liabilities)
				.Where(i => i.Liability.ExportSettings != null && i.Liability.ExportSettings.IncludeInTaxReport);

			var previousLiabilities = Expense.GetExpenses(_previousStart, _previousEnd)
				.Where(i => i.Activity.OrganisationalUnit.Organisation == _organisation)
				.ToList()
				.SelectMany(i => i.Liabilities)
				.Where(i => i.Liability.ExportSettings != null && i.Liability.ExportSettings.IncludeInTaxReport);

			var ledgers = new List<Ledger>();

			// Rows here are grouped by the liability's ledger rather than by activity, so one
			// ledger may combine amounts from many activities.
			ledgers.AddRange(liabilities.Select(i => i.Liability).Distinct());
			ledgers.AddRange(previousLiabilities.Select(i => i.Liability).Distinct());

			foreach (var ledger in ledgers.Distinct().OrderBy(i => i.Name))
			{
				decimal amount = 0;
				decimal previousAmount = 0;

				var previousLedgerLiabilities = previousLiabilities.Where(i => i.Liability == ledger).ToList();
				var ledgerLiabilities = liabilities.Where(i => i.Liability == ledger).ToList();

				if (previousLedgerLiabilities.Count() > 0)
					previousAmount = previousLedgerLiabilities.Sum(i => i.Amount);

				if (ledgerLiabilities.Count() > 0)
					amount = ledgerLiabilities.Sum(i => i.Amount);

				if (amount > 0 || previousAmount > 0)
				{
					// Unlike the revenue and expense tables, a row is created only when one of the
					// amounts is positive. No Total row is added here; the totals are returned
					// only through the out parameters.
					var row = table.AddRow();

					row.AddCell(ledger.Name);
					row.AddCell(String.Format("{0:C0}", previousAmount)).Style.SetHorizontalAlign(HorizontalAlign.Right);
					row.AddCell(String.Format("{0:C0}", amount)).Style.SetHorizontalAlign(HorizontalAlign.Right);
				}

				// Calculate total amount
				totalAmount += amount;
				previousTotalAmount += previousAmount;
			}
		}

		/// <summary>
		/// Every section table shares this header layout: the section name, then the previous year,
		/// then the selected year. Callers must add cells in that same order.
		/// </summary>
		private Table CreateTable(string name)
		{
			Table table = new Table();

			table.Header.Style.Padding.FromMillimeter(0.5f);
			table.Header.Style.Font.SetColor("#ffffff");
			table.Header.Style.SetBackgroundColor("#000000");

			table.Style.Margin.FromMillimeter(0, 0, 0, 5);

			table.Header.AddHeader(name);

			// The column titles come from the year fields, so a 2024 report shows 2023 and 2024
			// headers.
			table.Header.AddHeader(_previousStart.Year.ToString()).Style.SetHorizontalAlign(HorizontalAlign.Right);

			table.Header.AddHeader(_start.Year.ToString()).Style.SetHorizontalAlign(HorizontalAlign.Right);
			table.Header.Style.Font.SetStyle(FontStyle.Bold);

			// Data rows alternate between the light grey and white backgrounds.
			table.RowStyle.SetBackgroundColor("#F1F2F4");
			table.AlternatingRowStyle.SetBackgroundColor("#ffffff");

			return table;
		}

		/// <summary>
		/// All figures come from the out parameters of the three section methods, so this method
		/// must run after them.
		/// </summary>
		private void RenderTotals(Control container, decimal revenue, decimal expenses, decimal taxes, decimal previousRevenue, decimal previousExpenses, decimal previousTaxes)
		{
			var table = CreateTable("Totals");

			container.Controls.Add(table);

			TableRow revenueRow = table.AddRow();
			TableRow expensesRow = table.AddRow();
			TableRow taxesRow = table.AddRow();
			TableRow netRow = table.AddRow();


			revenueRow.AddCell("Revenue");
			revenueRow.AddCell(String.Format("{0:C0}", previousRevenue)).Style.SetHorizontalAlign(HorizontalAlign.Right);
			revenueRow.AddCell(String.Format("{0:C0}", revenue)).Style.SetHorizontalAlign(HorizontalAlign.Right);

			expensesRow.AddCell("Expenses");
			expensesRow.AddCell(String.Format("{0:C0}", previousExpenses)).Style.SetHorizontalAlign(HorizontalAlign.Right);
			expensesRow.AddCell(String.Format("{0:C0}", expenses)).Style.SetHorizontalAlign(HorizontalAlign.Right);

			taxesRow.AddCell("Taxes");
			taxesRow.AddCell(String.Format("{0:C0}", previousTaxes)).Style.SetHorizontalAlign(HorizontalAlign.Right);
			taxesRow.AddCell(String.Format("{0:C0}", taxes)).Style.SetHorizontalAlign(HorizontalAlign.Right);

			netRow.AddCell("Net Income");
			netRow.Style.Border.Top.FromPoints(0.1f);

			netRow.Style.Font.SetStyle(FontStyle.Bold);
			netRow.Style.Font.SetColor("#E94B58");
			netRow.Style.SetBackgroundColor("#ffffff");

			netRow.AddCell(String.Format("{0:C0}", (previousRevenue - previousExpenses - previousTaxes))).Style.SetHorizontalAlign(HorizontalAlign.Right);
			// Net income is revenue minus expenses minus taxes for each year. For example, 1000
			// revenue, 600 expenses and 100 taxes give 300.
			netRow.AddCell(String.Format("{0:C0}", (revenue - expenses - taxes))).Style.SetHorizontalAlign(HorizontalAlign.Right);
		}

		/// <summary>
		/// Builds the whole document in memory and returns its bytes. Page one holds the logo,
		/// contact details and title; page two holds the four tables.
		/// </summary>
		public byte[] Render()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				Document document = new Document(PageSize.A4, PageOrientation.Portrait);

				document.Style.Margin.FromMillimeter(20.0f);
				document.Style.Font.SetSize(10);

				DocumentPage firstPage = document.AddPage(PageSize.A4, PageOrientation.Portrait);

				// The logo file is read synchronously from a location resolved by the application.
				// File.ReadAllBytes throws if the file is missing, which aborts the render.
				var imageControl = new ImageControl(File.ReadAllBytes(Application.Current.ResolveLocation("logo\\logo-compact.png")));

				imageControl.Style.SetWidthFromMillimeter(25.0f);
				imageControl.Style.SetHorizontalAlign(HorizontalAlign.Left);

				firstPage.Controls.Add(imageControl);

				Panel panel = new Panel();

				panel.Style.SetWidthFromMillimeter(200.0f);
				// The contact panel is positioned absolutely, 20 mm from the right and 45.3 mm
				// from the top, instead of flowing after the logo.
				panel.Style.Position.SetRightTopFromMillimeter(20.0f, 45.3f);
				panel.Style.SetHorizontalAlign(HorizontalAlign.Right);

				var textBlock = new TextBlock("NORTHWIND HOLDINGS");
				textBlock.Style.Font.SetStyle(FontStyle.Bold);
				panel.Controls.Add(textBlock);

				panel.Controls.Add(new TextBlock("TAX ID. 00.000.000.0-000.000"));
				panel.Controls.Add(new TextBlock("Example Street No.1, Sample District"));
				panel.Controls.Add(new TextBlock("Sample Region, SAMPLE PROVINCE, COUNTRY 00000"));
				panel.Controls.Add(new TextBlock("Tel:. +00 000 0000 0000"));

				firstPage.Controls.Add(panel);

				// The title shows only the selected year, even though the tables also show the
				// previous year.
				var block = new TextBlock($"Profit / Loss Statement {this._start.Year}");

				block.Style.Margin.FromMillimeter(0, 0, 60, 0);

				block.Style.SetHorizontalAlign(HorizontalAlign.Center);
				block.Style.Font.SetSize(24);
				block.Style.Font.SetColor("#000000");
				block.Style.Font.SetStyle(FontStyle.Bold);

				firstPage.Controls.Add(block);

				var headerBlock = new TextBlock("Northwind Holdings");

				headerBlock.Style.Margin.FromMillimeter(0, 0, 0, 0);

				headerBlock.Style.SetHorizontalAlign(HorizontalAlign.Center);
				headerBlock.Style.Font.SetSize(24);
				headerBlock.Style.Font.SetColor("#000000");
				headerBlock.Style.Font.SetStyle(FontStyle.Bold);

				firstPage.Controls.Add(headerBlock);

				// The four tables are added to this page in call order, so they appear as revenue,
				// expenses, taxes and totals.
				DocumentPage secondPage = document.AddPage();

				RenderRevenue(secondPage, out decimal revenue, out decimal previousRevenue);
				RenderExpenses(secondPage, out decimal expenses, out decimal previousExpenses);
				RenderTaxes(secondPage, out decimal taxes, out decimal previousTaxes);

				RenderTotals(secondPage, revenue, expenses, taxes, previousRevenue, previousExpenses, previousTaxes);

				// The document is written into the memory stream. ToArray copies the stream's
				// contents out before the using block disposes it.
				document.Render(stream);

				return stream.ToArray();
			}
		}

	}
}

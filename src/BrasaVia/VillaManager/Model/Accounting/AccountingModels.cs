/*
 * Persisted accounting entities: journal categories that look up the expenses and payments that
 * use them, a CSV export of one ledger's mutations, and the settings objects a ledger embeds.
 * ExportItem reads the ledger's mutations and its balance before the range from the other Ledger
 * part. It then walks the mutations in date order, keeping a running balance, and writes a
 * start-balance row followed by one row per mutation. The settings classes only hold flags and
 * references, which the booking and balance code reads.
 */
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Attribute;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text;
using CsvHelper;
using System.Globalization;

namespace BrasaVia.VillaManager.Model.Accounting
{
    [PersistedEntity]
    [ModuleItem("Accounting", "Category")]
    [Artwork("category")]
    public class JournalCategory : Entity
    {
        /// <summary>
        /// Single throws when no category, or more than one category, has this exact name, so
        /// lookups by name only succeed while names are unique.
        /// </summary>
        public static JournalCategory GetByName(string name)
        {
            return EntityStore.Query<JournalCategory>().Where(i => i.Name == name).Single();
        }

        [Required]
        [PersistedState]
        [Searchable]
        [DefaultSortValue]
        public virtual string Name { get; set; }

        [PersistedState]
        [PropertyContext("multiline")]
        public virtual string Description { get; set; }

        [PersistedState]
        [InsertPath]
        public virtual JournalCategorySettings Settings { get; set; }

        [PersistedState]
        [InsertPath]
        public virtual ISet<JournalCategoryOtherCosts> OtherCosts { get; set; }

        public virtual IQueryable<Expense> Expenses
        {
            get
            {
                // An expense matches when at least one of its lines carries this category; the
                // filter is on the expense itself, so an expense with several matching lines still
                // appears once.
                return EntityStore.Query<Expense>().Where(i => i.Expenses.Any(j => j.Category == this));
            }
        }

        public virtual IQueryable<Payment> Payments
        {
            get
            {
                // Same rule as Expenses, applied to the lines of each payment.
                return EntityStore.Query<Payment>().Where(i => i.Payments.Any(j => j.Category == this));
            }
        }

        public override string ToString()
        {
            return this.Name;
        }
    }

    [PersistedEntity]
    [ModuleItem("Accounting")]
    [Artwork("accounting")]
    public partial class Ledger : Entity
    {

        [ModelMethod]
        [ModelMethodBinaryResponse("export.csv")]
        public virtual byte[] ExportItem(DateTime start, DateTime end)
        {
            // The start date counts from its midnight, while the end date is exclusive, so a
            // mutation filed on the end day is left out.
            var mutations = this.Mutations.Where(i => i.FiledDate.Date >= start.Date && i.FiledDate < end.Date).OrderBy(i => i.FiledDate);

            // With no mutations in the range the method returns null, not a CSV holding only the
            // start balance.
            if (mutations.Count() > 0)
            {
                var list = new List<object>();

                var first = mutations.FirstOrDefault();
                // Balance at the end of the day before the range, which covers every mutation
                // filed before start.
                var startBalance = this.GetBalanceOnDay(start.Date.AddDays(-1));
                var runningBalance = startBalance;

                // Every row sets the same seven keys in the same order so the CSV columns line up;
                // the start row leaves all but Balance and Description empty.
                IDictionary<string, object> startRow = new ExpandoObject();
                startRow.Add("Journal", string.Empty);
                startRow.Add("Date", string.Empty);
                startRow.Add("OffsetAccount", string.Empty);
                startRow.Add("In", string.Empty);
                startRow.Add("Out", string.Empty);
                // The cast to int drops the fraction, e.g. 1250.75 is written as 1250; In, Out and
                // Balance below are cast the same way.
                startRow.Add("Balance", (int)startBalance);
                startRow.Add("Description", "Start balance");
                list.Add(startRow);

                foreach(var mutation in mutations){

                    // The running balance always adds debit and subtracts credit, whatever the
                    // ledger's Type. Example: start 500, debit 200, credit 50 gives 650.
                    runningBalance = runningBalance + mutation.Debit - mutation.Credit;

                    var description = mutation.Remarks;

                    // Remarks win; the journal's description is used only when the remarks are
                    // null or empty and the mutation came from a journal.
                    if (string.IsNullOrEmpty(description) && mutation.Origin != null)
                    {
                        description = mutation.Origin.Description;

                    }

                    IDictionary<string, object> row = new ExpandoObject();
                    if (mutation.Origin != null)
                    {
                        row.Add("Journal", mutation.Origin.MutationID);
                    }
                    else
                    {
                        row.Add("Journal", string.Empty);
                    }
                    row.Add("Date", string.Format("{0:d-M-yyyy}", mutation.FiledDate));
                    // OffsetAccount is read without a null check, so every mutation in the range
                    // needs an offset ledger.
                    row.Add("OffsetAccount", mutation.OffsetAccount.Name);
                    row.Add("In", (int)mutation.Debit);
                    row.Add("Out", (int)mutation.Credit);
                    row.Add("Balance", (int)runningBalance);
                    row.Add("Description", description);
                    list.Add(row);
                }

                using (StringWriter writer = new StringWriter())
                using (CsvWriter csvWriter = new CsvWriter(writer, CultureInfo.InvariantCulture))
                {
                    // The invariant culture keeps number formatting independent of the server's
                    // locale; the text is then encoded as UTF-8 bytes for the binary response.
                    csvWriter.WriteRecords(list);
                    var csvContent = writer.ToString();

                    return Encoding.UTF8.GetBytes(csvContent);
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Bank and TransferFeeLedger are only offered and required when IsBankAccount is set;
    /// transfers, interest and bank costs book against TransferFeeLedger.
    /// </summary>
    public class LedgerBankInformation
    {
        [PersistedState]
        public virtual bool IsBankAccount { get; set; }

        [Required]
        [PersistedState]
        [ConditionalAvailability("IsBankAccount", true)]
        public virtual Bank Bank { get; set; }

        [Required]
        [PersistedState]
        [ConditionalAvailability("IsBankAccount", true)]
        public virtual Ledger TransferFeeLedger { get; set; }

    }

    public class LedgerExportSettings
    {
        [PersistedState]
        public virtual bool AddToFinancialExport { get; set; }

        [PersistedState]
        public virtual bool IncludeInProfitLoss { get; set; }

        [PersistedState]
        public virtual bool IncludeInTaxReport { get; set; }
    }

    public class LedgerSettings
    {
        [PersistedState]
        public virtual bool IsBookable { get; set; }

        [PersistedState]
        public virtual bool IsHidden { get; set; }
    }

    /// <summary>
    /// Ledger balances treat IsLiability, IsRevenue and IsEquity as credit-increase; IsAsset,
    /// IsExpense or no flag at all gives the debit-increase rule.
    /// </summary>
    public class LedgerType
    {
        [PersistedState]
        public virtual bool IsRevenue { get; set; }

        [PersistedState]
        public virtual bool IsLiability { get; set; }

        [PersistedState]
        public virtual bool IsEquity { get; set; }

        [PersistedState]
        public virtual bool IsAsset { get; set; }

        [PersistedState]
        public virtual bool IsExpense { get; set; }
    }

}

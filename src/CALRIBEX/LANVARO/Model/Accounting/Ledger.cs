/*
 * Keeps a ledger account whose balance is not stored but summed on demand from LedgerMutation
 * records queried through PocoStore, along with the operations that post money between ledgers.
 * Every posting goes through Book. Book writes a credit mutation on the source and a debit
 * mutation on the destination with the same date, amount and remarks, then saves both ledgers.
 * Credit, Debit, Balance and the per-day helpers query those mutations again on each call, and the
 * ledger's Type decides whether credits or debits raise the balance. Settings drive archiving and
 * status, and ExportItem turns a date range into a CSV with a running balance.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using CsvHelper;
using CALRIBEX.LANVARO.Meta.Module.Accounting;
using CALRIBEX.LANVARO.Meta.Security.Filter.Accounting;
using CALRIBEX.LANVARO.Model.Attribute;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    /// <summary>
    /// Archiving goes through Settings.IsArchived and status through GetStatus; apart from
    /// StartBalance, the class holds no balance field.
    /// </summary>
    [PersistedEntity]
    [ModuleItem("Accounting", "Ledgers")]
    [Artwork("accounting", "accounting")]

    public class Ledger : Entity, IArchivableEntity, IEntity, IStatusContainer
    {
        #region Properties

        #region Info
        #region Name
        /// <summary>
        /// Get matches this exactly and ToString returns it, so two ledgers sharing a name make Get
        /// throw.
        /// </summary>
        [PersistedState]
        [DefaultSortValue]
        [Searchable]
        [Required]
        public virtual string Name { get; set; }

        [PersistedState]
        [DefaultSortValue]
        [Searchable]
        [Required]
        public virtual string PublicName { get; set; }

        /// <summary>
        /// Opening amount added in every balance computation (Balance, GetBalanceOnDay and the
        /// opening row of ExportItem) before any mutation is counted.
        /// </summary>
        [PersistedState]
        [DefaultOutput]
        [FormatString("{0:C0}")]
        [PropertyContext("currency")]
        public virtual decimal StartBalance { get; set; }
        #endregion

        #region Settings

        /// <summary>
        /// AddInterest reads InterestLedger from here and throws a ModelException when Bank or its
        /// InterestLedger is null.
        /// </summary>
        [PersistedState]
        [InsertPath]
        public virtual LedgerBankInformation Bank { get; set; }

        /// <summary>
        /// A null Settings counts as not archived and gives the "active" status; Archive creates
        /// one when it is missing.
        /// </summary>
        [PersistedState]
        [InsertPath]
        public virtual LedgerSettings Settings { get; set; }

        [PersistedState]
        [InsertPath]
        public virtual LedgerExportSettings ExportSettings { get; set; }

        /// <summary>
        /// Decides the sign of the balance: liability, revenue and equity ledgers rise with
        /// credits, while any other Type, or a null Type, rises with debits.
        /// </summary>
        [PersistedState]
        [InsertPath]
        public virtual LedgerType Type { get; set; }
        #endregion
        #endregion

        #region Computations
        [DefaultOutput]
        [FormatString("{0:C0}")]
        [PropertyContext("currency")]
        public virtual decimal Credit
        {
            get
            {
                // Each access runs the Mutations query again, once to count and once to sum; when
                // there are no mutations the count check returns 0 directly.
                if (Mutations != null && Mutations.Count() > 0)
                    return Mutations.Sum(i => i.Credit);
                else
                    return 0;
            }
        }

        [DefaultOutput]
        [FormatString("{0:C0}")]
        [PropertyContext("currency")]
        public virtual decimal Debit
        {
            get
            {
                // Same pattern as Credit, summing the Debit of all mutations of this ledger.
                if (Mutations != null && Mutations.Count() > 0)
                    return Mutations.Sum(i => i.Debit);
                else
                    return 0;
            }
        }

        [DefaultOutput]
        [FormatString("{0:C0}")]
        [PropertyContext("currency")]
        public virtual decimal Balance
        {
            get
            {
                // A ledger without a Type is handled as debit-normal, the same as the final
                // branch.
                if (Type == null)
                {
                    return StartBalance + (Debit - Credit);
                }

                // Example: StartBalance 100, debits 40 and credits 15 give 100 + 15 - 40 = 75
                // here, and 125 for an asset ledger.
                if (Type.IsLiability || Type.IsRevenue || Type.IsEquity)
                {
                    return StartBalance + (Credit - Debit);
                }
                else
                {
                    return StartBalance + (Debit - Credit);
                }
            }
        }
        #endregion
        #endregion

        #region Relations

        /// <summary>
        /// Filters all LedgerMutation records by Ledger == this as a fresh query on each access, so
        /// callers that count and then enumerate it run it twice.
        /// </summary>
        public virtual IQueryable<LedgerMutation> Mutations
        {
            get { return PocoStore.Query<LedgerMutation>().Where(i => i.Ledger == this); }
        }
        #endregion

        #region Methods
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Only a ledger whose derived Balance is exactly zero can be archived; otherwise a
        /// ModelException is thrown and nothing changes. The flag is set on Settings, created if
        /// missing, and the ledger is saved at once.
        /// </summary>
        public virtual void Archive()
        {
            if (Balance != 0)
            {
                throw new ModelException("The balance of this ledger is not yet on 0. Unable to archive this ledger.");
            }

            if (Settings == null)
            {
                Settings = new LedgerSettings();
            }

            Settings.IsArchived = true;
            EntityHelper.Save(this);
        }

        public virtual bool IsArchived()
        {
            return Settings != null && Settings.IsArchived;
        }

        /// <summary>
        /// The checks run in order, so an archived ledger reports "archived" even if it is also
        /// hidden or not bookable, and a hidden one reports "hidden" before bookability is checked.
        /// </summary>
        public virtual EntityStatus GetStatus()
        {
            if (Settings != null)
            {
                if (Settings.IsArchived)
                {
                    return new EntityStatus(EntityStatus.StatusSeverity.None, "archived");
                }

                if (Settings.IsHidden)
                {
                    return new EntityStatus(EntityStatus.StatusSeverity.Warning, "hidden");
                }

                if (!Settings.IsBookable)
                {
                    return new EntityStatus(EntityStatus.StatusSeverity.None, "not bookable");
                }
            }

            return new EntityStatus(EntityStatus.StatusSeverity.Success, "active");
        }

        /// <summary>
        /// Builds a BalanceSheetReport for the organisation and year and wraps its rendered output
        /// as balancesheet.pdf.
        /// </summary>
        [ModelMethod(GroupName = "Finances")]
        public static FileContent GetBalanceSheet(IDebitor organisation, int year)
        {
            BalanceSheetReport report = new BalanceSheetReport(organisation, year);
            return new FileContent("balancesheet.pdf", report.Render());
        }

        [ModelMethod(GroupName = "Finances")]
        public static FileContent GetCashflowSheet(IDebitor organisation, int year)
        {
            CashFlowReport report = new CashFlowReport(organisation, year);
            return new FileContent("cashflowsheet.pdf", report.Render());
        }

        /// <summary>
        /// Returns null when no mutation falls in the range. Otherwise it returns a UTF-8 CSV with
        /// a start-balance row followed by one row per mutation in filed-date order.
        /// </summary>
        [ModelMethod]
        public virtual FileContent ExportItem(DateTime start, DateTime end)
        {
            // Both bounds compare the date part, so bookings on the end day itself are included.
            // For start 1-3 and end 31-3, bookings up to 31-3 23:59 are exported.
            var mutations = Mutations.Where(i => i.FiledDate.Date >= start.Date && i.FiledDate.Date <= end.Date).OrderBy(i => i.FiledDate);

            if (mutations.Count() > 0)
            {
                var lines = new List<object>();

                // The opening balance runs through the day before start, so mutations on the start
                // day appear as rows and not inside the opening figure. For start 1-3 it is the
                // balance at the end of the last day of February.
                var startBalance = this.GetBalanceOnDay(start.Date.AddDays(-1));

                IDictionary<string, object> startRow = new ExpandoObject();
                startRow.Add("Journal", string.Empty);
                startRow.Add("Date", string.Empty);
                startRow.Add("OffsetAccount", string.Empty);
                startRow.Add("In", string.Empty);
                startRow.Add("Out", string.Empty);
                // Amounts in the CSV are cast to int, which drops the fraction toward zero: 99.75
                // becomes 99 and -99.75 becomes -99.
                startRow.Add("Balance", (int)startBalance);
                startRow.Add("Description", "Start balance");
                lines.Add(startRow);

                decimal runningBalance = startBalance;
                foreach (var item in mutations)
                {
                    // Remarks take precedence; the journal's description is used only when the
                    // remarks are null or empty and the mutation has an origin.
                    string description = item.Remarks;
                    if (string.IsNullOrEmpty(description) && item.Origin != null)
                    {
                        description = item.Origin.Description;
                    }

                    IDictionary<string, object> row = new ExpandoObject();

                    if (item.Origin != null)
                    {
                        row.Add("Journal", item.Origin.MutationID);
                    }
                    else
                    {
                        row.Add("Journal", string.Empty);
                    }

                    // The running balance moves as Balance does: liability, revenue and equity
                    // ledgers grow with credits, the others with debits.
                    runningBalance = runningBalance+(Type != null && (Type.IsLiability || Type.IsRevenue || Type.IsEquity) ? item.Credit - item.Debit : item.Debit - item.Credit);
                    // Trace for an asset ledger opening at 100: a debit of 30 gives a row balance
                    // of 130, then a credit of 20 gives 110. Debit fills the In column and Credit
                    // fills Out.
                    row.Add("Date", string.Format("{0:d-M-yyyy}", item.FiledDate));
                    row.Add("OffsetAccount", item.OffsetAccount.Name);
                    row.Add("In", (int)item.Debit);
                    row.Add("Out", (int)item.Credit);
                    row.Add("Balance", (int)runningBalance);
                    row.Add("Description", description);

                    lines.Add(row);
                }
                using (var writer = new StringWriter())
                {
                    // The false argument lets CsvWriter close the StringWriter when it is
                    // disposed, so the text is read and returned inside this inner using block.
                    using (var csv = new CsvWriter(writer, CultureInfo.InvariantCulture, false))
                    {
                        csv.WriteRecords(lines);
                        return new FileContent(name: "export.csv", bytes: Encoding.UTF8.GetBytes(writer.ToString()));
                    }
                }
            }

            return null;
        }
        #endregion


        #region Computations
        /// <summary>
        /// Moves amount from source (credited) to destination (debited), dated now in UTC. A
        /// positive transferCosts adds a second booking that credits source again. With amount 500
        /// and costs 2, source gets credits of 500 and 2 and destination a debit of 500.
        /// </summary>
        [ModelMethod(GroupName = "Mutate")]
        public static void Transfer([RequiredAttribute, FilterAttribute(typeof(AssetLedger))] Ledger source, [RequiredAttribute, FilterAttribute(typeof(AssetLedger))] Ledger destination, [PropertyContext("currency")] decimal amount, [PropertyContext("currency")] decimal transferCosts, [PropertyContext("multiline")] [Required] string remarks)
        {
            // With a fee, the default activity is checked before any booking, so nothing is
            // written when it is missing.
            GeneralActivity act = null;
            if (transferCosts > 0)
            {
                act = GeneralActivity.GetDefault();
                if (act == null)
                {
                    throw new ModelException("There is no default activity set, please set a default activity where the transfer fee needs to get booked on.");
                }
            }

            // An amount of zero or less books nothing here, yet the fee booking below still runs
            // when transferCosts is positive.
            Ledger.Book(null, source, destination, amount, remarks);

            if (transferCosts > 0)
            {
                // The fee is a separate booking from the source to the payment fees ledger of the
                // default activity's unit, after the main transfer.
                Ledger.Book(null, source, act.OrganisationalUnit.PaymentFeesLedger, transferCosts, "Transfer fee");
            }
        }

        /// <summary>
        /// Credits the revenue ledger and debits the asset ledger by amount, dated now in UTC.
        /// </summary>
        [ModelMethod(GroupName = "Mutate")]
        public static void AddLiquidity([RequiredAttribute, FilterAttribute(typeof(RevenueLedgers))]  Ledger source, [RequiredAttribute, FilterAttribute(typeof(AssetLedger))] Ledger destination, [PropertyContext("currency")] decimal amount, [PropertyContext("multiline"), Required] string remarks)
        {
            Ledger.Book(null, source, destination, amount, remarks);
        }

        /// <summary>
        /// Credits this ledger, acting as the equity source, and debits destination.
        /// </summary>
        [ModelMethod(GroupName = "Mutate")]
        public virtual void AddEquity([RequiredAttribute, FilterAttribute(typeof(AssetLedger))] Ledger destination, [PropertyContext("currency")] decimal amount, [PropertyContext("multiline"), Required] string remarks)
        {
            Ledger.Book(null, this, destination, amount, remarks);
        }

        /// <summary>
        /// A positive amount credits this ledger and debits source. A negative one swaps the two
        /// and books the absolute value, so -50 debits this ledger 50 and credits source 50. Zero
        /// books nothing, because Book ignores amounts that are not positive. Without customDate
        /// the booking is dated now in UTC and fileDate is ignored.
        /// </summary>
        [ModelMethod(GroupName = "Mutate")]
        public virtual void FileLiabilityCorrection(bool customDate, [RequiredAttribute, ConditionalAvailability("customDate", true)] DateTime fileDate, [RequiredAttribute, FilterAttribute(typeof(ExpenseLedgers))] Ledger source, [PropertyContext("currency")] [RequiredAttribute] decimal amount, [PropertyContext("multiline")] string remarks)
        {
            if (customDate)
            {
                if (amount < 0)
                {
                    Ledger.Book(null, source, this, fileDate, Math.Abs(amount), remarks);
                    return;
                }


                Ledger.Book(null, this, source, fileDate, amount, remarks);
            }
            else
            {
                if (amount < 0)
                {
                    Ledger.Book(null, source, this, Math.Abs(amount), remarks);
                    return;
                }

                Ledger.Book(null, this, source, amount, remarks);
            }
        }

        /// <summary>
        /// Mirror of FileLiabilityCorrection: a positive amount credits the revenue source and
        /// debits this ledger, and a negative one credits this ledger and debits source by the
        /// absolute value.
        /// </summary>
        [ModelMethod(GroupName = "Mutate")]
        public virtual void FileAssetCorrection(bool customDate, [RequiredAttribute, ConditionalAvailability("customDate", true)] DateTime fileDate, [RequiredAttribute, FilterAttribute(typeof(RevenueLedgers))] Ledger source, [PropertyContext("currency")] [RequiredAttribute] decimal amount, [PropertyContext("multiline")] string remarks)
        {
            if (customDate)
            {
                if (amount < 0)
                {
                    Ledger.Book(null, this, source, fileDate, Math.Abs(amount), remarks);
                    return;
                }
                Ledger.Book(null, source, this, fileDate, amount, remarks);
            }
            else
            {
                if (amount < 0)
                {
                    Ledger.Book(null, this, source, Math.Abs(amount), remarks);
                    return;
                }

                Ledger.Book(null, source, this, amount, remarks);
            }
        }

        /// <summary>
        /// Requires Bank and its InterestLedger. fileDate is used only when customDate is true;
        /// otherwise the booking is dated now in UTC.
        /// </summary>
        [ModelMethod(GroupName = "Mutate")]
        public virtual void AddInterest(bool customDate, [RequiredAttribute, ConditionalAvailability("customDate", true)] DateTime fileDate, [PropertyContext("currency"), Required] decimal amount)
        {
            if (Bank == null || Bank.InterestLedger == null)
            {
                throw new ModelException("This ledger has no interest ledger set. Unable to add interest.");
            }

            if (customDate)
            {
                // Interest is credited to the bank's interest ledger and debited to this ledger.
                Ledger.Book(null, Bank.InterestLedger, this, fileDate, amount, "Interest");
            }
            else
            {
                Ledger.Book(null, Bank.InterestLedger, this, amount, "Interest");
            }
        }

        /// <summary>
        /// Credits this ledger and debits the payment fees ledger of the default activity's
        /// organisational unit. The default activity is checked first, so nothing is booked without
        /// it.
        /// </summary>
        [ModelMethod(GroupName = "Mutate")]
        public virtual void AddBankCosts(bool customDate, [RequiredAttribute, ConditionalAvailability("customDate", true)] DateTime fileDate, [PropertyContext("currency"), Required] decimal amount)
        {
            var act = GeneralActivity.GetDefault();
            if (act == null)
            {
                throw new ModelException("There is no default activity set, please set a default activity where the transfer fee needs to get booked on.");
            }

            if (customDate)
            {
                Ledger.Book(null, this, act.OrganisationalUnit.PaymentFeesLedger, fileDate, amount, "Bank costs");
            }
            else
            {
                Ledger.Book(null, this, act.OrganisationalUnit.PaymentFeesLedger, amount, "Bank costs");
            }
        }

        /// <summary>
        /// Deletes every mutation whose Origin is the given journal, across all ledgers. No ledger
        /// is saved here; balances read afterwards simply no longer count those mutations.
        /// </summary>
        public static void RemoveFromLedger(Journal owner)
        {
            var items = PocoStore.Query<LedgerMutation>().Where(i => i.Origin == owner);

            foreach (var item in items)
            {
                item.Delete();
            }
        }

        /// <summary>
        /// Overload that dates the booking DateTime.UtcNow.
        /// </summary>
        public static void Book(Journal origin, Ledger source, Ledger destination, decimal amount, string remarks)
        {
            Ledger.Book(origin, source, destination, DateTime.UtcNow, amount, remarks);
        }

        /// <summary>
        /// Throws when both ledgers are the same, books nothing for an amount of zero or below, and
        /// uses UTC now when filedDate is null. The credit is written on source before the debit on
        /// destination. Each mutation names the other ledger as OffsetAccount and carries the same
        /// origin, remarks, date and amount.
        /// </summary>
        public static void Book(Journal origin, Ledger source, Ledger destination, DateTime? filedDate, decimal amount, string remarks)
        {
            if (source == destination)
            {
                throw new Exception("Source and destination ledger cannot be the same");
            }

            if (amount > 0)
            {
                if (filedDate == null)
                    filedDate = DateTime.UtcNow;

                source.AddCredit(origin, destination, filedDate.Value, amount, remarks);
                destination.AddDebit(origin, source, filedDate.Value, amount, remarks);

                EntityHelper.Save(source);
                EntityHelper.Save(destination);
            }
        }

        /// <summary>
        /// Creates and saves a single credit mutation on this ledger; only Book calls it, paired
        /// with AddDebit on the other ledger.
        /// </summary>
        private void AddCredit(Journal journal, Ledger offsetAccount, DateTime filedDate, decimal amount, string remarks)
        {
            new LedgerMutation
            {
                Ledger = this,
                Remarks = remarks,
                Origin = journal,
                FiledDate = filedDate,
                Credit = amount,
                OffsetAccount = offsetAccount
            }.Save();
        }

        private void AddDebit(Journal journal, Ledger offsetAccount, DateTime filedDate, decimal amount, string remarks)
        {
            new LedgerMutation
            {
                Ledger = this,
                Remarks = remarks,
                Origin = journal,
                FiledDate = filedDate,
                Debit = amount,
                OffsetAccount = offsetAccount
            }.Save();
        }

        /// <summary>
        /// Exact name match; returns null when no ledger has the name and throws when more than one
        /// does.
        /// </summary>
        public static Ledger Get(string name)
        {
            return EntityStore.Query<Ledger>().Where(i => i.Name == name).SingleOrDefault();
        }

        /// <summary>
        /// Counts every mutation filed on or before the given date, ignoring the time of day.
        /// Example: a liability ledger with StartBalance 0, credits 200 and debits 50 up to that
        /// day returns 150.
        /// </summary>
        public virtual decimal GetBalanceOnDay(DateTime day)
        {
            var items = Mutations.Where(i => i.FiledDate.Date <= day.Date);

            if (items.Count() > 0)
            {
                // The sign follows the ledger type as in Balance.
                if (this.Type != null && (this.Type.IsLiability || this.Type.IsRevenue || this.Type.IsEquity))
                    return this.StartBalance + items.Sum(i => i.Credit) - items.Sum(i => i.Debit);
                else
                {
                    return this.StartBalance + items.Sum(i => i.Debit) - items.Sum(i => i.Credit);
                }
            }
            else
            {
                // With no bookings up to that day the balance is the start balance.
                return this.StartBalance;
            }
        }

        /// <summary>
        /// Cumulative debit from the first mutation up to and including the given day, not the
        /// debit of that day alone; 0 when there are none.
        /// </summary>
        public virtual decimal GetDebitOnDay(DateTime day)
        {
            var items = Mutations.Where(i => i.FiledDate.Date <= day.Date);

            if (items.Count() > 0)
            {
                return items.Sum(i => i.Debit);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Cumulative credit counterpart of GetDebitOnDay, up to and including the given day.
        /// </summary>
        public virtual decimal GetCreditOnDay(DateTime day)
        {
            var items = Mutations.Where(i => i.FiledDate.Date <= day.Date);

            if (items.Count() > 0)
            {
                return items.Sum(i => i.Credit);
            }
            else
            {
                return 0;
            }
        }


        /// <summary>
        /// Debit of the single calendar day of start: start 5-3 14:00 gives end 6-3, so only
        /// mutations filed on 5-3 match.
        /// </summary>
        public virtual decimal GetDebit(DateTime start)
        {
            var end = start.Date.AddDays(1);

            return Mutations.Where(i => i.FiledDate.Date >= start.Date && i.FiledDate.Date < end.Date).Sum(i => i.Debit);
        }

        public virtual decimal GetDebit(DateTime start, DateTime end)
        {
            // Both ends are inclusive by date, as in ExportItem.
            return Mutations.Where(i => i.FiledDate.Date >= start.Date && i.FiledDate.Date <= end.Date).Sum(i => i.Debit);
        }

        /// <summary>
        /// Credit of the single calendar day of start, built the same way as GetDebit(DateTime).
        /// </summary>
        public virtual decimal GetCredit(DateTime start)
        {
            var end = start.Date.AddDays(1);

            return Mutations.Where(i => i.FiledDate.Date >= start.Date && i.FiledDate.Date < end.Date).Sum(i => i.Credit);
        }

        /// <summary>
        /// Credit between two dates, with both ends inclusive by date.
        /// </summary>
        public virtual decimal GetCredit(DateTime start, DateTime end)
        {
            return Mutations.Where(i => i.FiledDate.Date >= start.Date && i.FiledDate.Date <= end.Date).Sum(i => i.Credit);
        }
        #endregion
    }

    /// <summary>
    /// AddInterest posts interest against InterestLedger and throws a ModelException when it is not
    /// set.
    /// </summary>
    public class LedgerBankInformation
    {
        [PersistedState]
        public virtual bool IsBankAccount { get; set; }

        [Required()]
        [PersistedState, ConditionalAvailability("IsBankAccount", true)]
        public virtual Bank Bank { get; set; }

        [Required()]
        [PersistedState, ConditionalAvailability("IsBankAccount", true)]
        public virtual Ledger InterestLedger { get; set; }
    }

    public class LedgerExportSettings
    {
        [PersistedState]
        public virtual bool AddToFinancialExport { get; set; }

        [PersistedState]
        public virtual bool IncludeInProfitLoss { get; set; }

        [PersistedState]
        public virtual bool IncludeInTaxReport { get; set; }

        [PersistedState, ConditionalAvailability("IncludeInTaxReport", true)]
        public virtual bool ShowOnInvoices { get; set; }
    }

    /// <summary>
    /// GetStatus checks these flags in the order IsArchived, IsHidden, then IsBookable.
    /// </summary>
    public class LedgerSettings
    {
        [PersistedState]
        public virtual bool IsBookable { get; set; }

        [PersistedState]
        public virtual bool IsHidden { get; set; }

        [PersistedState]
        [Availability(Availability.Manual)]
        public virtual bool IsArchived { get; set; }
    }

    /// <summary>
    /// Balance, GetBalanceOnDay and ExportItem read these flags. Only IsLiability, IsRevenue and
    /// IsEquity change the sign there, so IsAsset and IsExpense behave the same as having no flag
    /// set.
    /// </summary>
    public class LedgerType
    {
        #region State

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
        #endregion
    }

}

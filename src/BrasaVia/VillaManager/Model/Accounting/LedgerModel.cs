/*
 * Gives Ledger its double-entry booking and balance logic. The public mutate methods all funnel
 * into Book, which credits the source ledger and debits the destination, writing one
 * LedgerMutation per side with the other ledger as offset account. Balances and totals are
 * computed on demand from Mutations, the query of every mutation whose Ledger is this one, with
 * the sign chosen by the ledger's Type flags. The static report methods hand rendering to report
 * classes and return their bytes as PDF downloads.
 */
using BrasaVia.VillaManager.Meta.Document.Accounting;
using System;
using System.Linq;
using BrasaVia.VillaManager.Meta.Security.Filter.Accounting;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Attribute;
using BrasaVia.VillaManager.Model.Accounting;

namespace BrasaVia.VillaManager.Model.Accounting
{
	public partial class Ledger : Entity
	{

        [ModelMethodBinaryResponse("balancesheet.pdf")]
        [ModelMethod(GroupName = "Finances")]
        public static byte[] GetBalanceSheet(IDebitor organisation, int year)
        {
            // Rendering is delegated entirely to the report class; the byte array is returned as
            // the balancesheet.pdf download.
            var report = new BalanceSheetReport(organisation, year);
            return report.Render();
        }

        [ModelMethodBinaryResponse("cashflowsheet.pdf")]
        [ModelMethod(GroupName = "Finances")]
        public static byte[] GetCashflowSheet(IDebitor organisation, int year)
        {
            var report = new CashFlowReport(organisation, year);
            return report.Render();
        }

        #region Public

        [ModelMethod(GroupName="Mutate")]
		public static void Transfer(
			[Required]
			[Filter(typeof(AssetLedger))]
			Ledger source,
            [Required]
			[Filter(typeof(AssetLedger))]
			Ledger destination,
            [PropertyContext("currency")]
			decimal amount,
            [PropertyContext("currency")]
            decimal transferCosts,
            [Required]
            [PropertyContext("multiline")]
            string remarks)
		{
            // The fee is validated before the main transfer is booked, so a fee on a non-bank
            // source throws before anything has been written.
            if (transferCosts > 0 && (source.Bank == null || source.Bank.IsBankAccount == false))
            {
                throw new ModelException("A transfer fee has been added, but the sourcce is not a bank account.");
            }

			// Booked with no journal origin. With a fee, the source loses both: amount 100 and fee
			// 5 credit the source 100 and 5, and debit the destination 100 and the fee ledger 5.
			Book(null, source, destination, amount, remarks);

            if (transferCosts > 0)
            {
                // Bank is known to be set here because the check above throws for a fee without
                // one.
                Book(null, source, source.Bank.TransferFeeLedger, transferCosts, "Transfer fee");
            }
		}

		[ModelMethod(GroupName="Mutate")]
		public static void AddLiquidity(
            [Required]
			[Filter(typeof(RevenueLedgers))]
			Ledger source,
			[Required]
			[Filter(typeof(AssetLedger))]
			Ledger destination,
            [PropertyContext("currency")]
			decimal amount,
            [Required]
            [PropertyContext("multiline")]
            string remarks)
		{
			// Moves the amount from a revenue ledger into an asset ledger, crediting the revenue
			// side.
			Book(null, source, destination, amount, remarks);
		}

		[ModelMethod(GroupName="Mutate")]
		public virtual void AddEquity(
            [Required]
            [Filter(typeof(AssetLedger))]
            Ledger destination,
            [PropertyContext("currency")]
            decimal amount,
            [Required]
            [PropertyContext("multiline")]
            string remarks)
		{
			// This ledger is the source, so it is credited and the destination asset ledger is
			// debited.
			Book(null, this, destination, amount, remarks);
		}

		[ModelMethod(GroupName="Mutate")]
		public virtual void FileCorrection(
            bool customDate,
		[Required]
            [ConditionalAvailability("customDate", true)]
			DateTime fileDate,
			[Required]
			[Filter(typeof(ExpenseLedgers))]
			Ledger source,
            [Required]
            [PropertyContext("currency")]
			decimal amount,
            [PropertyContext("multiline")]
            string remarks)
		{
            // A negative amount flows from this ledger to the expense ledger and a positive one
            // the other way; the negative amount is booked as its absolute value, because Book
            // writes nothing for amounts that are not positive.
            if (customDate)
            {
                if (amount < 0)
                {
                    Book(null, this, source, fileDate, Math.Abs(amount), remarks);
                }
                else
                {
                    Book(null, source, this, fileDate, amount, remarks);
                }
            }
            else
            {
                if (amount < 0)
                {
                    Book(null, this, source, Math.Abs(amount), remarks);
                }
                else
                {
                    Book(null, source, this, amount, remarks);
                }
            }
			
		}

		[ModelMethod(GroupName="Mutate")]
		public virtual void AddInterest(
            bool customDate,
		[Required]
            [ConditionalAvailability("customDate", true)]
			DateTime fileDate,
            [Required]
			[PropertyContext("currency")]
			decimal amount)
		{
            if (customDate)
            {
                // Interest flows from the bank's TransferFeeLedger into this ledger, so this.Bank
                // must be set; a non-positive amount books nothing.
                Book(null, this.Bank.TransferFeeLedger, this, fileDate, amount, "Interest");
            }
            else
            {
                Book(null, this.Bank.TransferFeeLedger, this, amount, "Interest");
            }
		}

		[ModelMethod(GroupName="Mutate")]
		public virtual void AddBankCosts(
            bool customDate,
		[Required]
            [ConditionalAvailability("customDate", true)]
			DateTime fileDate,
            [Required]
			[PropertyContext("currency")]
			decimal amount)
		{
            if (customDate)
            {
                // Mirror of AddInterest: this ledger is credited and the fee ledger debited.
                Book(null, this, this.Bank.TransferFeeLedger, fileDate, amount, "Bank costs");
            }
            else
            {
                Book(null, this, this.Bank.TransferFeeLedger, amount, "Bank costs");
            }
		}

		#endregion

		#region Internal

		/// <summary>
		/// Deletes every mutation whose Origin is the given journal, which includes both sides of
		/// each booking Book made for it.
		/// </summary>
		public static void RemoveFromLedger(Journal owner)
		{
			foreach (var mutation in PocoStore.Query<LedgerMutation>().Where(i => i.Origin == owner))
			{
				mutation.Delete();
			}
		}

		public static void Book(
			Journal origin,
			Ledger source,
			Ledger destination,
			decimal amount,
			string remarks)
		{
			// Without a date the booking is filed at the current UTC time.
			Book(origin, source, destination, DateTime.UtcNow, amount, remarks);
		}

		public static void Book(
			Journal origin,
			Ledger source,
			Ledger destination,
			DateTime filedDate,
			decimal amount,
			string remarks)
		{

			// Booking a ledger to itself would write a debit and a credit that cancel out, so it
			// is rejected before anything is saved.
			if (source == destination)
			{
				throw new Exception("Source and destination ledger cannot be the same");
			}
            
			// Zero or negative amounts are ignored: no exception and no mutations, so a reverse
			// booking needs source and destination swapped, as FileCorrection does.
			if (amount > 0 )
			{
				// The source credit and the destination debit each hold the other ledger as
				// OffsetAccount, which the CSV export shows; both mutations are saved before the
				// ledgers are.
				source.AddCredit(origin, destination, filedDate, amount, remarks);

				destination.AddDebit(origin, source, filedDate, amount, remarks);

				source.Save();
				destination.Save();
			}
		}

		/// <summary>
		/// Saves a credit-only mutation on this ledger; Debit is left at its default.
		/// </summary>
		private void AddCredit(Journal journal, Ledger offsetAccount, DateTime filedDate, decimal amount, string remarks)
		{
			new LedgerMutation()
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
			new LedgerMutation()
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
		/// Cumulative balance up to and including the whole given day. Example: start 1000 with
		/// debits of 300 and credits of 100 so far gives 1200 for an asset ledger and 800 for a
		/// liability.
		/// </summary>
		public virtual decimal GetBalanceOnDay(DateTime day)
		{
			var query = this.Mutations.Where(i => i.FiledDate.Date <= day.Date);

			// With no mutations up to the day the result is the start balance.
			if (query.Count() > 0)
			{
				// Liability, revenue and equity ledgers count credit as increase, the rest debit,
				// as in the Balance property.
				if (this.Type != null && (this.Type.IsLiability || this.Type.IsRevenue || this.Type.IsEquity))
				{
					return this.StartBalance + query.Sum(i => i.Credit) - query.Sum(i => i.Debit);
				}
				else
				{
					return this.StartBalance + query.Sum(i => i.Debit) - query.Sum(i => i.Credit);
				}
			}
			return this.StartBalance;
		}

		/// <summary>
		/// Running total of debits up to and including the day, not the debits of that day alone;
		/// zero when there are none.
		/// </summary>
		public virtual decimal GetDebitOnDay(DateTime day)
		{
			var query = this.Mutations.Where(i => i.FiledDate.Date <= day.Date);

			if (query.Count() > 0)
			{
				return query.Sum(i => i.Debit);
			}
			return 0;
		}

		/// <summary>
		/// Credit counterpart of GetDebitOnDay.
		/// </summary>
		public virtual decimal GetCreditOnDay(DateTime day)
		{
			var query = this.Mutations.Where(i => i.FiledDate.Date <= day.Date);

			if (query.Count() > 0)
			{
				return query.Sum(i => i.Credit);
			}
			return 0;
		}

		public virtual decimal GetDebit(DateTime start)
		{
			// Single-day window: from the day's midnight up to, but not including, the next
			// midnight.
			DateTime end = start.Date.AddDays(1);

			return this.Mutations.Where(i => i.FiledDate.Date >= start.Date && i.FiledDate.Date < end.Date).Sum(i => i.Debit);
		}

		public virtual decimal GetDebit(DateTime start, DateTime end)
		{
			// Both ends are inclusive by date, so a start and an end on the same day give that
			// day's debits.
			return this.Mutations.Where(i => i.FiledDate.Date >= start.Date && i.FiledDate.Date <= end.Date).Sum(i => i.Debit);
		}

		public virtual decimal GetCredit(DateTime start)
		{
			DateTime end = start.Date.AddDays(1);

			return this.Mutations.Where(i => i.FiledDate.Date >= start.Date && i.FiledDate.Date < end.Date).Sum(i => i.Credit);
		}

		public virtual decimal GetCredit(DateTime start, DateTime end)
		{
			return this.Mutations.Where(i => i.FiledDate.Date >= start.Date && i.FiledDate.Date <= end.Date).Sum(i => i.Credit);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Opening amount every balance calculation starts from; shown as currency without
		/// decimals.
		/// </summary>
		[PersistedState]
		[FormatString("{0:C0}")]
		[PropertyContext("currency")]
		[DefaultOutput]
		public virtual decimal StartBalance
		{
			get;
			set;
		}

        [PersistedState]
        [InsertPath]
        public virtual LedgerBankInformation Bank
        {
            get;
            set;
        }

        [PersistedState]
        [InsertPath]
        public virtual LedgerSettings Settings
		{
			get;
			set;
		}

        [PersistedState]
        [InsertPath]
        public virtual LedgerExportSettings ExportSettings
        {
            get;
            set;
        }

        [PersistedState]
        [InsertPath]
        public virtual LedgerType Type
		{
			get;
			set;
		}

		[PersistedState]
		[Required]
        [DefaultSortValue]
        [Searchable]
		public virtual string Name
		{
			get;
			set;
		}

        /// <summary>
        /// Second required name held next to Name; ToString uses Name only.
        /// </summary>
        [PersistedState]
        [Required]
        [DefaultSortValue]
        [Searchable]
        public virtual string PublicName
        {
            get;
            set;
        }

        [DefaultOutput]
		[PropertyContext("currency")]
		[FormatString("{0:C0}")]
		public virtual decimal Credit
		{
			get
			{
				// Total across every mutation ever filed, regardless of date; zero when the ledger
				// has none.
				if (this.Mutations != null && this.Mutations.Count() > 0)
				{
					return this.Mutations.Sum(i => i.Credit);
				}
				return 0;
			}
		}

		[DefaultOutput]
		[PropertyContext("currency")]
		[FormatString("{0:C0}")]
		public virtual decimal Debit
		{
			get
			{
				if (this.Mutations != null && this.Mutations.Count() > 0)
				{
					return this.Mutations.Sum(i => i.Debit);
				}
				return 0;
			}
		}

		[DefaultOutput]
		[PropertyContext("currency")]
		[FormatString("{0:C0}")]
		public virtual decimal Balance
		{
			get
			{
                // A ledger without a Type gets the debit-increase rule, the same as an asset or
                // expense ledger.
                if (this.Type == null)
                {
                    return this.StartBalance + (this.Debit - this.Credit);
                }

				if (this.Type.IsLiability || this.Type.IsRevenue || this.Type.IsEquity)
				{
					return this.StartBalance + (this.Credit - this.Debit);
				}
				else
				{
					return this.StartBalance + (this.Debit - this.Credit);
				}
			}
		}

		public virtual IQueryable<LedgerMutation> Mutations
		{
			get
			{
				// Each access builds a fresh query against the store, so Credit, Debit and Balance
				// query again on every read.
				return PocoStore.Query<LedgerMutation>().Where(i => i.Ledger == this);
			}
		}

		#endregion

		public override string ToString()
		{
			return this.Name;
		}
	}
}

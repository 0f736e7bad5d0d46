/*
 * Exercises Ledger's booking methods on a fresh Books fixture per test. It covers transfers with
 * fees, liquidity, equity, interest, bank costs, corrections, balances by ledger type, status and
 * archiving, the CSV export, journal numbering and store queries. Most tests book through these
 * methods and then read Balance, Credit, Debit or Mutations. Where a fee or cost needs the default
 * activity, Books(withActivity: false) is used to check that the call throws and leaves no booking
 * behind.
 */
using System;
using System.Linq;
using System.Text;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using Xunit;

namespace CALRIBEX.LANVARO.Meta.Tests
{
    public class LedgerTests
    {
        [Fact]
        public void TransferBooksTheAmountAndTheFeeOnTheDefaultActivity()
        {
            var books = new Books();

            // Bank pays 100 to Cash plus a fee of 5 booked to Fees: Bank ends at -105.
            Ledger.Transfer(books.Bank, books.Cash, 100, 5, "To the till");

            Assert.Equal(-105, books.Bank.Balance);
            Assert.Equal(100, books.Cash.Balance);
            Assert.Equal(5, books.Fees.Balance);
        }

        [Fact]
        public void TransferFeeWithoutDefaultActivityBooksNothing()
        {
            var books = new Books(withActivity: false);

            // Without a default activity the whole transfer throws, and not even the 100 stays
            // booked.
            Assert.Throws<ModelException>(() => Ledger.Transfer(books.Bank, books.Cash, 100, 5, "To the till"));

            Assert.Empty(PocoStore.Query<LedgerMutation>());
        }

        [Fact]
        public void LiquidityEquityInterestAndBankCostsMoveBetweenTheirLedgers()
        {
            var books = new Books();

            Ledger.AddLiquidity(books.Sales, books.Cash, 40, "Till");
            books.Equity.AddEquity(books.Bank, 500, "Shares");
            books.Bank.AddInterest(false, DateTime.MinValue, 12);
            books.Bank.AddBankCosts(false, DateTime.MinValue, 2);

            Assert.Equal(40, books.Sales.Balance);
            Assert.Equal(40, books.Cash.Balance);
            Assert.Equal(500, books.Equity.Balance);
            Assert.Equal(12, books.Interest.Balance);
            Assert.Equal(2, books.Fees.Balance);
            // Bank: 500 equity plus 12 interest minus 2 bank costs gives 510.
            Assert.Equal(510, books.Bank.Balance);
        }

        [Fact]
        public void BankCostsWithoutDefaultActivityBookNothing()
        {
            var books = new Books(withActivity: false);

            Assert.Throws<ModelException>(() => books.Bank.AddBankCosts(false, DateTime.MinValue, 2));

            Assert.Empty(books.Bank.Mutations);
        }

        [Fact]
        public void CorrectionsUseTheCustomDateAndANegativeAmountSwapsTheDirection()
        {
            var books = new Books();
            var day = new DateTime(2024, 3, 5);

            // With true the given day becomes the filed date; with false the MinValue date is not
            // used. A negative amount books in the opposite direction.
            books.Payable.FileLiabilityCorrection(true, day, books.Costs, 50, "Owed");
            books.Payable.FileLiabilityCorrection(false, DateTime.MinValue, books.Costs, -20, "Paid back");
            books.Cash.FileAssetCorrection(true, day, books.Sales, 30, "Found");
            books.Cash.FileAssetCorrection(false, DateTime.MinValue, books.Sales, -10, "Lost");

            // Payable 50 - 20 = 30 and Cash 30 - 10 = 20, each offset ledger mirroring its amount.
            Assert.Equal(30, books.Payable.Balance);
            Assert.Equal(30, books.Costs.Balance);
            Assert.Equal(20, books.Cash.Balance);
            Assert.Equal(20, books.Sales.Balance);
            Assert.Equal(new[] { day, day }, books.Payable.Mutations.Concat(books.Cash.Mutations).Where(i => i.Remarks == "Owed" || i.Remarks == "Found").Select(i => i.FiledDate));
        }

        [Fact]
        public void BalancesFollowTheLedgerType()
        {
            var books = new Books();
            books.Payable.StartBalance = 100;
            books.Cash.StartBalance = 100;
            books.Payable.FileLiabilityCorrection(false, DateTime.MinValue, books.Costs, 50, null);
            books.Payable.FileLiabilityCorrection(false, DateTime.MinValue, books.Costs, -20, null);
            books.Cash.FileAssetCorrection(false, DateTime.MinValue, books.Sales, 20, null);
            books.Cash.FileAssetCorrection(false, DateTime.MinValue, books.Sales, -50, null);

            // A liability adds credits to its start balance, 100 + 50 - 20 = 130. An asset adds
            // debits, 100 + 20 - 50 = 70.
            Assert.Equal((50m, 20m, 130m), (books.Payable.Credit, books.Payable.Debit, books.Payable.Balance));
            Assert.Equal((50m, 20m, 70m), (books.Cash.Credit, books.Cash.Debit, books.Cash.Balance));
            Assert.Equal(130, books.Payable.GetBalanceOnDay(DateTime.UtcNow));
            Assert.Equal(70, books.Cash.GetBalanceOnDay(DateTime.UtcNow));
            Assert.Equal(-30, books.Sales.Balance);
            Assert.Equal(-30, books.Sales.GetBalanceOnDay(DateTime.UtcNow));
            // A day before the bookings only the start balance counts.
            Assert.Equal(100, books.Cash.GetBalanceOnDay(DateTime.UtcNow.AddDays(-1)));
            var untyped = new Ledger { Name = "Untyped" };
            // A ledger with no Type still shows the booked 10 as its balance.
            Ledger.Book(null, books.Sales, untyped, 10, null);
            Assert.Equal((10m, 10m), (untyped.Balance, untyped.GetBalanceOnDay(DateTime.UtcNow)));
        }

        [Fact]
        public void StatusAndArchive()
        {
            var books = new Books();
            Assert.Equal("active", books.Cash.GetStatus().Text);
            // Hidden wins over not bookable, since IsBookable is still false when the text turns
            // to hidden.
            books.Cash.Settings.IsBookable = false;
            Assert.Equal("not bookable", books.Cash.GetStatus().Text);
            books.Cash.Settings.IsHidden = true;
            Assert.Equal("hidden", books.Cash.GetStatus().Text);

            books.Cash.FileAssetCorrection(false, DateTime.MinValue, books.Sales, 10, null);
            // A balance of 10 blocks Archive; after the -10 correction the balance is 0 and the
            // ledger archives.
            Assert.Throws<ModelException>(() => books.Cash.Archive());
            Assert.False(books.Cash.IsArchived());

            books.Cash.FileAssetCorrection(false, DateTime.MinValue, books.Sales, -10, null);
            books.Cash.Archive();
            Assert.True(books.Cash.IsArchived());
            Assert.Equal("archived", books.Cash.GetStatus().Text);

            var bare = new Ledger { Name = "Bare" };
            // A ledger with no settings and no bookings archives as well.
            bare.Archive();
            Assert.True(bare.IsArchived());
        }

        [Fact]
        public void BookWritesACreditAndADebitThatNameEachOther()
        {
            var books = new Books();

            // Booking a ledger against itself throws, and zero or negative amounts book nothing.
            Assert.ThrowsAny<Exception>(() => Ledger.Book(null, books.Cash, books.Cash, 10, null));
            Ledger.Book(null, books.Cash, books.Bank, 0, null);
            Ledger.Book(null, books.Cash, books.Bank, -5, null);
            Assert.Empty(PocoStore.Query<LedgerMutation>());

            Ledger.Book(null, books.Cash, books.Bank, 10, "Deposit");

            // The from ledger gets a credit and the to ledger a debit, each naming the other as
            // offset.
            var credit = Assert.Single(books.Cash.Mutations);
            var debit = Assert.Single(books.Bank.Mutations);
            Assert.Equal((10m, 0m, books.Bank), (credit.Credit, credit.Debit, credit.OffsetAccount));
            Assert.Equal((0m, 10m, books.Cash), (debit.Credit, debit.Debit, debit.OffsetAccount));
        }

        [Fact]
        public void ExportItemWritesTheStartBalanceAndTheBookingsInTheRange()
        {
            var books = new Books();
            // This booking lies before the range and makes up the start balance of 10.
            books.Cash.FileAssetCorrection(true, new DateTime(2024, 2, 10), books.Sales, 10, "Before");
            books.Cash.FileAssetCorrection(true, new DateTime(2024, 3, 1, 9, 0, 0), books.Sales, 100.75m, "Opening");
            books.Cash.FileAssetCorrection(true, new DateTime(2024, 3, 5), books.Sales, -30, "Refund");
            books.Cash.FileAssetCorrection(true, new DateTime(2024, 3, 31, 12, 0, 0), books.Sales, 5, "On the end day");

            // The whole end day is included, since the noon booking on it appears. Amounts are
            // written as whole numbers: 100.75 shows as 100 and the running balance of 110.75 as
            // 110, then 80 and 85.
            var file = books.Cash.ExportItem(new DateTime(2024, 3, 1), new DateTime(2024, 3, 31));

            Assert.Equal("export.csv", file.Name);
            Assert.Equal(new[]
            {
                "Journal,Date,OffsetAccount,In,Out,Balance,Description",
                ",,,,,10,Start balance",
                ",1-3-2024,Sales,100,0,110,Opening",
                ",5-3-2024,Sales,0,30,80,Refund",
                ",31-3-2024,Sales,5,0,85,On the end day"
            }, Encoding.UTF8.GetString(file.Content).Trim().Split("\r\n"));
            // On a liability the 40 goes under Out, and the running balance rises to 40.
            books.Payable.FileLiabilityCorrection(true, new DateTime(2024, 3, 2), books.Costs, 40, "Owed");
            Assert.EndsWith(",2-3-2024,Costs,0,40,40,Owed", Encoding.UTF8.GetString(books.Payable.ExportItem(new DateTime(2024, 3, 1), new DateTime(2024, 3, 31)).Content).Trim());
            // A range without bookings gives null instead of a file.
            Assert.Null(books.Cash.ExportItem(new DateTime(2024, 4, 1), new DateTime(2024, 5, 1)));
        }

        [Fact]
        public void JournalsAreNumberedPerDayAndDeletingOneRemovesItsBookings()
        {
            var books = new Books();
            var first = new Expense { Activity = books.Activity };
            var second = new Expense { Activity = books.Activity };
            EntityHelper.Save(first);
            EntityHelper.Save(second);

            // Numbers carry the creation date and a two-digit counter in save order.
            Assert.Equal($"M-ZDG-{first.CreatedDate:yyyyMMdd}-01", first.MutationID);
            Assert.Equal($"M-ZDG-{second.CreatedDate:yyyyMMdd}-02", second.MutationID);

            Ledger.Book(first, books.Cash, books.Costs, 10, null);
            Ledger.Book(second, books.Cash, books.Costs, 20, null);
            // Deleting a journal removes its bookings, so only the second journal's 20 remains on
            // Costs.
            EntityHelper.Delete(first);

            Assert.Equal(20, books.Costs.Balance);
            Assert.DoesNotContain(first, EntityStore.Query<Journal>());
        }

        [Fact]
        public void QueriesReachBaseTypesAndInterfacesAndTreatANullPathAsFalse()
        {
            var books = new Books();
            // An activity without an organisational unit is saved, yet GetDefault still returns
            // the fixture's activity.
            EntityHelper.Save(new GeneralActivity { Name = "No unit yet" });

            Assert.Same(books.Activity, GeneralActivity.GetDefault());
            Assert.Same(books.Organisation, EntityStore.Query<IDebitor>().Single());
            // The nine are the ledgers the fixture creates, found by querying the base type Entity
            // and then filtering.
            Assert.Equal(9, EntityStore.Query<Entity>().OfType<Ledger>().Count());
        }
    }
}

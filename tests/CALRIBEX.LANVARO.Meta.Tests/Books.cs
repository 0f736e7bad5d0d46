/*
 * Builds the fixture every test here starts from: a fresh Application with the accounting module
 * loaded and an emptied Telegram outbox. It adds nine ledgers that each set one ledger type flag,
 * an organisation and, unless told otherwise, an activity whose default organisational unit points
 * at five of those ledgers. The ledgers and the activity are exposed as properties, so tests can
 * check exactly which of them a filter or sub-selection returns. The two helpers save extra
 * ledgers and categories for tests that need them.
 */
using System;
using System.Collections.Generic;
using CALRIBEX.LANVARO.Meta.Module;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Model.CRM;

namespace CALRIBEX.LANVARO.Meta.Tests
{
    /// <summary>
    /// A new stand-in application with the accounting module loaded, as the example does, and a
    /// small set of books: the ledgers of one organisational unit and its default activity.
    /// </summary>
    public class Books
    {
        public Books(bool withActivity = true)
        {
            Application = new Application();
            // The outbox is a static collection on the client type, so it is cleared for each new
            // Books. Otherwise a test asserting a single message would also see messages from
            // earlier tests.
            CALRIBEX.LANVARO.Api.Telegram.Client.TelegramClient.Outbox.Clear();
            // Module keeps the loaded instance so that tests can set more options on it, such as
            // the receipt renderer.
            Module = Application.Load(new AccountingModule().SetPaymentPageBaseUrl("http://localhost:5000/payment"));

            Bank = NewLedger("Bank", asset: true);
            Cash = NewLedger("Cash", asset: true);
            Receivables = NewLedger("Receivables", asset: true);
            Sales = NewLedger("Sales", revenue: true);
            Interest = NewLedger("Interest", revenue: true);
            Fees = NewLedger("Payment fees", expense: true);
            Costs = NewLedger("Costs", expense: true);
            Payable = NewLedger("Accounts payable", liability: true);
            Equity = NewLedger("Equity", equity: true);
            // Only Bank gets bank information, with Interest as its interest ledger. NewLedger
            // already saved Bank, so it is saved a second time after this change.
            Bank.Bank = new LedgerBankInformation { IsBankAccount = true, InterestLedger = Interest };
            EntityHelper.Save(Bank);

            Organisation = new Organisation { Name = "Northwind" };
            EntityHelper.Save(Organisation);
            // With withActivity false, Activity stays null and no organisational unit refers to
            // the ledgers.
            if (withActivity)
            {
                // The unit uses Sales, Receivables, Fees, Payable and Costs, and leaves out Bank,
                // Cash, Interest and Equity. The activity starts with an empty category set and no
                // applied taxes.
                Activity = new GeneralActivity
                {
                    Name = "Shop",
                    CategorySet = new JournalCategorySet { Name = "Shop categories" },
                    AppliedTaxes = new List<TaxRate>(),
                    OrganisationalUnit = new OrganisationalUnit
                    {
                        IsDefault = true,
                        Organisation = Organisation,
                        SalesLedger = Sales,
                        AccountsReceivable = Receivables,
                        PaymentFeesLedger = Fees,
                        AccountsPayable = Payable,
                        ExpenseLedger = Costs
                    }
                };
                EntityHelper.Save(Activity);
            }
        }

        public Application Application { get; }
        public AccountingModule Module { get; }
        public Organisation Organisation { get; }
        public GeneralActivity Activity { get; }
        public Ledger Bank { get; }
        public Ledger Cash { get; }
        public Ledger Receivables { get; }
        public Ledger Sales { get; }
        public Ledger Interest { get; }
        public Ledger Fees { get; }
        public Ledger Costs { get; }
        public Ledger Payable { get; }
        public Ledger Equity { get; }

        /// <summary>
        /// Each flag sets the matching LedgerType flag, so a call with no flags gives a ledger of
        /// no type. Every ledger made here is bookable and has the same name and public name.
        /// </summary>
        public static Ledger NewLedger(string name, bool asset = false, bool revenue = false, bool expense = false, bool liability = false, bool equity = false)
        {
            var ledger = new Ledger
            {
                Name = name,
                PublicName = name,
                Settings = new LedgerSettings { IsBookable = true },
                ExportSettings = new LedgerExportSettings(),
                Type = new LedgerType { IsAsset = asset, IsRevenue = revenue, IsExpense = expense, IsLiability = liability, IsEquity = equity }
            };
            EntityHelper.Save(ledger);
            return ledger;
        }

        /// <summary>
        /// By default the category is bookable for both expenses and income. Passed settings
        /// replace the defaults whole, so any flag left unset is false. Each call saves a new
        /// category, even for a name that already exists.
        /// </summary>
        public JournalCategory NewCategory(string name, JournalCategorySettings settings = null)
        {
            var category = new JournalCategory { Name = name, Settings = settings ?? new JournalCategorySettings { IsBookable = true, IsExpense = true, IsIncome = true } };
            EntityHelper.Save(category);
            return category;
        }
    }
}

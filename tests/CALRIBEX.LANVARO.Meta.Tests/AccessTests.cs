/*
 * Checks the accountant and taxmanager access policies that the accounting module registers, using
 * books built fresh for each test because xUnit makes a new instance of the class per test. Two
 * helpers save expenses and payments in a chosen journal status. Each test then asks the resulting
 * Access which members may be read, updated, created or called. Further tests cover which records
 * each profile sees, the ledgers and categories that filters offer as choices, the order the model
 * sorter sets and the accountant's dashboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Model.DataFilter;
using CALRIBEX.LANVARO.Model.Telegram;
using CALRIBEX.LANVARO.Module;
using CALRIBEX.LANVARO.Security.AccessPolicy;
using Xunit;

namespace CALRIBEX.LANVARO.Meta.Tests
{
    public class AccessTests
    {
        private readonly Books _books = new Books();

        /// <summary>
        /// Every check in this class goes through the accountant profile. Only the taxmanager
        /// checks call the security mapping directly.
        /// </summary>
        private Access Accountant(object entity)
        {
            return _books.Application.Mapping.Security.GetAccess("accountant", entity);
        }

        /// <summary>
        /// Saves an expense on the books' activity, adds one item of a newly saved Food category
        /// unless amount is null, and sets the status last. A null amount leaves the expense with
        /// no items, which the tests name filed.
        /// </summary>
        private Expense NewExpense(JournalStatus status, decimal? amount = 10)
        {
            var expense = new Expense { Activity = _books.Activity };
            EntityHelper.Save(expense);
            if (amount.HasValue)
                expense.AddExpense(_books.NewCategory("Food"), amount.Value);
            expense.Status.Status = status;
            return expense;
        }

        /// <summary>
        /// Works like NewExpense for payments: one item receiving 10 unless withItem is false, then
        /// the status.
        /// </summary>
        private Payment NewPayment(JournalStatus status, bool withItem = true)
        {
            var payment = new Payment { Activity = _books.Activity };
            EntityHelper.Save(payment);
            if (withItem)
                payment.Payments.Add(new PaymentJournalItem { ReceivedAmount = 10 });
            payment.Status.Status = status;
            return payment;
        }

        [Fact]
        public void ExpenseClaimsLockTheExpenseInTheirState()
        {
            // An open expense with an item can be approved and declined and can have its creditor
            // and invoice changed, but its PaidWith is not readable yet.
            var open = Accountant(NewExpense(JournalStatus.Open));
            Assert.True(open.CanCall("Approve") && open.CanCall("Decline") && open.CanUpdate("Creditor") && open.CanUpdate("Invoice"));
            Assert.False(open.CanRead("PaidWith"));

            // Without items, neither amount is readable and approval is refused.
            var filed = Accountant(NewExpense(JournalStatus.Open, amount: null));
            Assert.False(filed.CanRead("Amount") || filed.CanRead("TransferAmount") || filed.CanCall("Approve"));

            // Once the expense is processing, declining is no longer offered, while approval stays
            // and PaidWith becomes readable.
            var processing = Accountant(NewExpense(JournalStatus.Processing));
            Assert.False(processing.CanCall("Decline"));
            Assert.True(processing.CanRead("PaidWith") && processing.CanCall("Approve"));

            // A finalized expense is locked except for its description: no approval, decline,
            // creditor or received date change, and no delete.
            var finalized = Accountant(NewExpense(JournalStatus.Finalized));
            Assert.False(finalized.CanCall("Approve") || finalized.CanCall("Decline") || finalized.CanUpdate("Creditor") || finalized.CanUpdate("Status.ReceivedDate") || finalized.CanDelete());
            Assert.True(finalized.CanUpdate("Description"));

            // A new expense that was never saved and has no activity still offers Approve, unlike
            // the saved expense without items above.
            Assert.True(Accountant(new Expense()).CanCall("Approve"));

            // Once a declarer is set, the accountant can no longer update the invoice, even though
            // the expense is still open.
            var uploaded = NewExpense(JournalStatus.Open);
            uploaded.Declarer = new Person { Name = "Ann" };
            Assert.False(Accountant(uploaded).CanUpdate("Invoice"));
        }

        [Fact]
        public void PaymentClaimsLockThePaymentInTheirState()
        {
            // Open payments behave like open expenses: approve and decline are offered and
            // ReceivedAmount is readable, but ReceivedBy is not.
            var open = Accountant(NewPayment(JournalStatus.Open));
            Assert.True(open.CanCall("Approve") && open.CanCall("Decline") && open.CanRead("ReceivedAmount"));
            Assert.False(open.CanRead("ReceivedBy"));

            // A saved payment without items hides GrossAmount and refuses approval, while a new
            // unsaved payment allows approval.
            var filed = Accountant(NewPayment(JournalStatus.Open, withItem: false));
            Assert.False(filed.CanRead("GrossAmount") || filed.CanCall("Approve"));
            Assert.True(Accountant(new Payment()).CanCall("Approve"));

            Assert.False(Accountant(NewPayment(JournalStatus.Processing)).CanCall("Decline"));

            // A declined payment, held in the variable named finalized, refuses approval, changes
            // to Payments and deletion.
            var finalized = Accountant(NewPayment(JournalStatus.Declined));
            Assert.False(finalized.CanCall("Approve") || finalized.CanUpdate("Payments") || finalized.CanDelete());
        }

        [Fact]
        public void LedgerClaimsDenyWhatTheLedgerTypeDoesNotOffer()
        {
            // Books gives bank information only to Bank, so only Bank offers interest and bank
            // costs; Cash, a plain asset ledger, offers neither.
            Assert.True(Accountant(_books.Bank).CanCall("AddInterest") && Accountant(_books.Bank).CanCall("AddBankCosts"));
            Assert.False(Accountant(_books.Cash).CanCall("AddInterest") || Accountant(_books.Cash).CanCall("AddBankCosts"));
            // Correction and equity calls follow the ledger type flags set in Books: liability for
            // Payable and equity for Equity.
            Assert.True(Accountant(_books.Payable).CanCall("FileLiabilityCorrection"));
            Assert.False(Accountant(_books.Cash).CanCall("FileLiabilityCorrection"));
            Assert.True(Accountant(_books.Equity).CanCall("AddEquity"));
            Assert.False(Accountant(_books.Cash).CanCall("AddEquity"));
            Assert.False(Accountant(_books.Cash).CanCall("FileAssetCorrection"));

            // Cash starts out archivable. After the asset correction of 5 against Sales is filed
            // by calling the entity directly, archiving is refused.
            Assert.True(Accountant(_books.Cash).CanArchive());
            _books.Cash.FileAssetCorrection(false, DateTime.MinValue, _books.Sales, 5, null);
            Assert.False(Accountant(_books.Cash).CanArchive());
        }

        [Fact]
        public void ProfilesAllowPerTypeAndShowWhatTheirFiltersLetThrough()
        {
            // The accountant's access to ledgers covers transfers and balances but not settings or
            // item export.
            var security = _books.Application.Mapping.Security;
            var ledger = Accountant(_books.Cash);
            Assert.True(ledger.CanCall("Transfer") && ledger.CanRead("Balance"));
            Assert.False(ledger.CanRead("Settings") || ledger.CanCall("ExportItem"));
            // On an open expense the accountant may create an invoice and call the grouped export,
            // but may not create PaidWith, refile or delete.
            var expense = Accountant(NewExpense(JournalStatus.Open));
            Assert.True(expense.CanCall("ExportOpenGroupedByCreditor") && expense.CanCreate("Invoice"));
            Assert.False(expense.CanCreate("PaidWith") || expense.CanCall("Refile") || expense.CanDelete());
            // Tax names are read-only to the accountant but editable to taxmanager, which in turn
            // cannot read a ledger's name.
            var tax = new ValueAddedTax();
            Assert.True(Accountant(tax).CanRead("Name"));
            Assert.False(Accountant(tax).CanUpdate("Name"));
            Assert.True(security.GetAccess("taxmanager", tax).CanUpdate("Name") && security.GetAccess("taxmanager", new TaxRule()).CanCreate("Name"));
            Assert.False(security.GetAccess("taxmanager", _books.Cash).CanRead("Name"));

            // Visibility is filtered per profile: the declined expense is left out and the open
            // one stays in.
            var declined = NewExpense(JournalStatus.Declined);
            var kept = NewExpense(JournalStatus.Open);
            Assert.Contains(kept, security.GetVisible<Expense>("accountant"));
            Assert.DoesNotContain(declined, security.GetVisible<Expense>("accountant"));
            // Archiving Cash removes it from the accountant's visible ledgers, while Bank stays.
            _books.Cash.Archive();
            Assert.DoesNotContain(_books.Cash, security.GetVisible<Ledger>("accountant"));
            Assert.Contains(_books.Bank, security.GetVisible<Ledger>("accountant"));

            Assert.Equal(new[] { "Assets", "Equity", "Revenue", "Expense", "Liability" }, security.AccessPolicies.Single(i => i.Key == "accountant").Profile.SubSelections);
            // Books made three asset ledgers: Bank, Cash and Receivables. With Cash archived
            // above, the Assets sub-selection gives the other two in the order Books created them.
            Assert.Equal(new[] { _books.Bank, _books.Receivables }, security.GetSubSelection<Ledger>("accountant", "Assets"));
            Assert.Equal(new[] { _books.Payable }, security.GetSubSelection<Ledger>("accountant", "Liability"));
        }

        [Fact]
        public void FiltersOfferTheLedgersAndCategoriesThatFit()
        {
            // With Cash's archived flag set in its settings, the paidWith choices for approving an
            // expense are the remaining asset ledgers, Bank and Receivables.
            var expense = NewExpense(JournalStatus.Open);
            _books.Cash.Settings.IsArchived = true;
            Assert.Equal(new[] { _books.Bank, _books.Receivables }, Choices.For(expense, typeof(Expense), "Approve", "paidWith").Cast<Ledger>());
            // Internal processing switches the choices to the expense ledgers, Fees and Costs.
            expense.Status.IsInternalProcessing = true;
            Assert.Equal(new[] { _books.Fees, _books.Costs }, Choices.For(expense, typeof(Expense), "Approve", "paidWith").Cast<Ledger>());

            // For a payment, receivedBy lists all three asset ledgers, including Cash with its
            // flag still set. Internal processing then switches the choices to the revenue ledgers
            // Sales and Interest.
            var payment = NewPayment(JournalStatus.Open);
            Assert.Equal(new[] { _books.Bank, _books.Cash, _books.Receivables }, Choices.For(payment, typeof(Payment), "Approve", "receivedBy").Cast<Ledger>());
            payment.Status.IsInternalProcessing = true;
            Assert.Equal(new[] { _books.Sales, _books.Interest }, Choices.For(payment, typeof(Payment), "Approve", "receivedBy").Cast<Ledger>());
            // Without an activity, the category choices for a payment item are every category in
            // the store.
            payment.Activity = null;
            Assert.Equal(EntityStore.Query<JournalCategory>(), Choices.For(payment, typeof(PaymentJournalItem), "Category").Cast<JournalCategory>());

            // With no entity, the choices come from the type alone: the liability ledger for a
            // liability expense, and the revenue ledgers as AddLiquidity sources.
            Assert.Equal(new[] { _books.Payable }, Choices.For(null, typeof(LiabilityExpense), "Liability").Cast<Ledger>());
            Assert.Equal(new[] { _books.Sales, _books.Interest }, Choices.For(null, typeof(Ledger), "AddLiquidity", "source").Cast<Ledger>());

            // Limiting the activity's expense categories to Drinks narrows an expense item's
            // choices to Drinks.
            var drinks = _books.NewCategory("Drinks");
            _books.Activity.CategorySet.ExpenseCategories = new HashSet<JournalCategory> { drinks };
            Assert.Equal(new[] { drinks }, Choices.For(expense, typeof(ExpenseJournalItem), "Category").Cast<JournalCategory>());
            // Without the activity the limit no longer applies. Two categories exist at this
            // point, Food from NewExpense and Drinks, so the count is 2.
            expense.Activity = null;
            Assert.Equal(2, Choices.For(expense, typeof(ExpenseJournalItem), "Category").Count);

            // Settings passed to NewCategory replace the defaults, so Old is income but not
            // bookable. It is left out of the income choices, while bookable Drinks appears among
            // the expense choices.
            var notBookable = _books.NewCategory("Old", new JournalCategorySettings { IsIncome = true });
            Assert.DoesNotContain(notBookable, Choices.For(null, typeof(JournalCategorySet), "IncomeCategories").Cast<JournalCategory>());
            Assert.Contains(drinks, Choices.For(null, typeof(JournalCategorySet), "ExpenseCategories").Cast<JournalCategory>());
        }

        [Fact]
        public void TheSorterOrdersTheTypesAndTheirMembers()
        {
            // Single asserts that the loaded model has exactly one sorter.
            var sorter = _books.Application.Mapping.Model.Sorters.Single();

            Assert.Equal(new[] { typeof(Ledger), typeof(Journal), typeof(Payment), typeof(Expense), typeof(JournalCategory), typeof(TaxRate) }, sorter.TypeOrder);
            // Only the first four members of Expense are checked; the other lists are compared in
            // full.
            Assert.Equal(new[] { "MutationID", "Activity", "Declarer", "Creditor" }, sorter.GetMemberOrder(typeof(Expense)).Take(4));
            Assert.Equal(new[] { "ReceivedBy", "ReceivedDate", "CompletedDate", "IsSetup", "Status" }, sorter.GetMemberOrder(typeof(JournalStatusSettings)));
            Assert.Equal(new[] { "IsAsset", "IsRevenue", "IsExpense", "IsLiability" }, sorter.GetMemberOrder(typeof(LedgerType)));
        }

        [Fact]
        public void TheAccountantDashboardListsWhatAwaitsApprovalOrPayment()
        {
            var open = NewExpense(JournalStatus.Open);
            var processing = NewExpense(JournalStatus.Processing);
            NewExpense(JournalStatus.Finalized);
            var waiting = NewPayment(JournalStatus.Processing);
            NewPayment(JournalStatus.Declined);

            var dashboard = _books.Application.ResolveModule<LANVAROWebApplication>(true).GetDashboard("accountant");

            // Filed expenses gives the open and processing expenses but not the finalized one.
            // Waiting for payment gives the processing payment but not the declined one.
            Assert.Equal(new[] { "Filed expenses", "Waiting for payment" }, dashboard.Select(i => i.Title));
            Assert.Equal(new object[] { open, processing }, dashboard[0].Run());
            Assert.Equal(new object[] { waiting }, dashboard[1].Run());
        }
    }
}

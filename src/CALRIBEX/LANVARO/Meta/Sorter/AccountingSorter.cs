/*
 * Declares the ordering for the accounting model inside a single Sort override. The first chain
 * ranks model types, and each later chain ranks the members of one type. In every chain, SetOrder
 * opens the chain and each ThenBy adds the next entry, so the written sequence of lines is the
 * order that gets registered.
 */
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Sorter;
using System;
using System.Linq;

namespace CALRIBEX.LANVARO.Meta.Sorter
{
    public class AccountingSorter : ModelSorter
    {
        /// <summary>
        /// Each statement starts with SetOrder and then calls ThenBy, so a member's place within
        /// its chain sets its rank, and moving a line changes the order.
        /// </summary>
        protected override void Sort()
        {
            // The non-generic SetOrder ranks whole types rather than members: Ledger comes first,
            // then Journal, Payment, Expense and JournalCategory, with TaxRate last.
            SetOrder()
                .ThenBy<Ledger>()
                .ThenBy<Journal>()
                .ThenBy<Payment>()
                .ThenBy<Expense>()
                .ThenBy<JournalCategory>()
                .ThenBy<TaxRate>();

            // Expense starts with MutationID and Activity, places the amounts before Description
            // and Invoice, and ends with the plural-named Expenses, Liabilities and Mutations
            // members.
            SetOrder<Expense>()
                .ThenBy(i => i.MutationID)
                .ThenBy(i => i.Activity)
                .ThenBy(i => i.Declarer)
                .ThenBy(i => i.Creditor)
                .ThenBy(i => i.NoWithholdingTax)
                .ThenBy(i => i.PaidWith)
                .ThenBy(i => i.Amount)
                .ThenBy(i => i.TransferAmount)
                .ThenBy(i => i.Description)
                .ThenBy(i => i.Invoice)
                .ThenBy(i => i.Status)
                .ThenBy(i => i.Expenses)
                .ThenBy(i => i.Liabilities)
                .ThenBy(i => i.Mutations);

            SetOrder<JournalStatusSettings>()
                .ThenBy(i => i.ReceivedBy)
                .ThenBy(i => i.ReceivedDate)
                .ThenBy(i => i.CompletedDate)
                .ThenBy(i => i.IsSetup)
                .ThenBy(i => i.Status);

            // Payment follows the same pattern as Expense: it starts with MutationID and Activity
            // and ends with Mutations, so the members the two types share sit at the start and the
            // end of both chains.
            SetOrder<Payment>()
                .ThenBy(i => i.MutationID)
                .ThenBy(i => i.Activity)
                .ThenBy(i => i.For)
                .ThenBy(i => i.Debitor)
                .ThenBy(i => i.ReceivedBy)
                .ThenBy(i => i.Category)
                .ThenBy(i => i.GrossAmount)
                .ThenBy(i => i.ReceivedAmount)
                .ThenBy(i => i.Description)
                .ThenBy(i => i.Invoice)
                .ThenBy(i => i.Payments)
                .ThenBy(i => i.Status)
                .ThenBy(i => i.Mutations);

            SetOrder<TransationInformation>()
                .ThenBy(i => i.FiledDate)
                .ThenBy(i => i.From)
                .ThenBy(i => i.To)
                .ThenBy(i => i.Amount);

            SetOrder<ExpenseJournalItem>()
                .ThenBy(i => i.Category)
                .ThenBy(i => i.Amount)
                .ThenBy(i => i.TransferAmount);

            SetOrder<JournalStatusSettings>()
                .ThenBy(i => i.Status);

            SetOrder<JournalCategorySettings>()
                .ThenBy(i => i.IsBookable)
                .ThenBy(i => i.IsIncome)
                .ThenBy(i => i.IncomeTaxRule)
                .ThenBy(i => i.IsExpense)
                .ThenBy(i => i.ExpenseTaxRule)
                .ThenBy(i => i.HasVat);

            SetOrder<ScheduledPayment>()
                .ThenBy(i => i.Enabled)
                .ThenBy(i => i.Creditor)
                .ThenBy(i => i.DayOfMonth)
                .ThenBy(i => i.Category)
                .ThenBy(i => i.Amount)
                .ThenBy(i => i.Description)
                .ThenBy(i => i.LastScheduledDate);

            // Name ranks first for GeneralActivity, and the related sets and settings follow it,
            // ending with ExpenseManagement.
            SetOrder<GeneralActivity>()
                .ThenBy(i => i.Name)
                .ThenBy(i => i.CategorySet)
                .ThenBy(i => i.Invoicing)
                .ThenBy(i => i.ScheduledPayments)
                .ThenBy(i => i.Payments)
                .ThenBy(i => i.Expenses)
                .ThenBy(i => i.OrganisationalUnit)
                .ThenBy(i => i.RateSettings)
                .ThenBy(i => i.ExpenseManagement);

            // After the two names, the Ledger amounts run in the order StartBalance, Debit, Credit
            // and Balance, followed by Type, Settings and Bank.
            SetOrder<Ledger>()
                .ThenBy(i => i.Name)
                .ThenBy(i => i.PublicName)
                .ThenBy(i => i.StartBalance)
                .ThenBy(i => i.Debit)
                .ThenBy(i => i.Credit)
                .ThenBy(i => i.Balance)
                .ThenBy(i => i.Type)
                .ThenBy(i => i.Settings)
                .ThenBy(i => i.Bank);

            SetOrder<LedgerSettings>()
                .ThenBy(i => i.IsBookable)
                .ThenBy(i => i.IsHidden);

            // The four LedgerType flags are ranked as asset, revenue, expense, liability.
            SetOrder<LedgerType>()
                .ThenBy(i => i.IsAsset)
                .ThenBy(i => i.IsRevenue)
                .ThenBy(i => i.IsExpense)
                .ThenBy(i => i.IsLiability);
        }
    }
}

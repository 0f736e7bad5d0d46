/*
 * Declares a fixed ordering for the accounting model, using the fluent SetOrder and ThenBy calls
 * inherited from ModelSorter. One chain sets the sequence of model types, and each generic chain
 * sets the sequence of members within one type. Within every chain, an element's place in its
 * ThenBy list sets its rank.
 */
using BrasaVia.VillaManager.Model.Accounting;
using CALRIBEX.LANVARO.Sorter;

namespace BrasaVia.VillaManager.Meta.Sorter;

public class AccountingSorter : ModelSorter
{
    protected override void Sort()
    {
        // The parameterless SetOrder starts the type-level chain, so Ledger ranks first, followed
        // by Journal, Payment, Expense, JournalCategory and TaxRate.
        SetOrder().ThenBy<Ledger>().ThenBy<Journal>().ThenBy<Payment>().ThenBy<Expense>().ThenBy<JournalCategory>().ThenBy<TaxRate>();
        // MutationID leads the Expense members, and the collection members Expenses, Liabilities
        // and Mutations come last.
        SetOrder<Expense>().ThenBy(i => i.MutationID).ThenBy(i => i.Declarer).ThenBy(i => i.Owner).ThenBy(i => i.Creditor).ThenBy(i => i.NoWithholdingTax).ThenBy(i => i.PaidWith).ThenBy(i => i.Amount).ThenBy(i => i.TransferAmount).ThenBy(i => i.Description).ThenBy(i => i.Image).ThenBy(i => i.Status).ThenBy(i => i.Expenses).ThenBy(i => i.Liabilities).ThenBy(i => i.Mutations);
        SetOrder<JournalStatusSettings>().ThenBy(i => i.ReceivedBy).ThenBy(i => i.ReceivedDate).ThenBy(i => i.IsSetup).ThenBy(i => i.Status).ThenBy(i => i.Remarks);
        SetOrder<Payment>().ThenBy(i => i.MutationID).ThenBy(i => i.For).ThenBy(i => i.Owner).ThenBy(i => i.Debitor).ThenBy(i => i.ReceivedBy).ThenBy(i => i.Category).ThenBy(i => i.GrossAmount).ThenBy(i => i.ReceivedAmount).ThenBy(i => i.Description).ThenBy(i => i.Status);
        SetOrder<TransationInformation>().ThenBy(i => i.To).ThenBy(i => i.Amount);
        SetOrder<ExpenseJournalItem>().ThenBy(i => i.Category).ThenBy(i => i.Amount).ThenBy(i => i.TransferAmount);
        SetOrder<JournalStatusSettings>().ThenBy(i => i.Status);
        SetOrder<JournalCategorySettings>().ThenBy(i => i.IsBookable).ThenBy(i => i.IsIncome).ThenBy(i => i.IncomeTaxRule).ThenBy(i => i.IsExpense).ThenBy(i => i.ExpenseTaxRule).ThenBy(i => i.HasVat);
        SetOrder<Ledger>().ThenBy(i => i.Name).ThenBy(i => i.PublicName).ThenBy(i => i.StartBalance).ThenBy(i => i.Debit).ThenBy(i => i.Credit).ThenBy(i => i.Balance).ThenBy(i => i.Type).ThenBy(i => i.Settings).ThenBy(i => i.Bank);
        SetOrder<LedgerSettings>().ThenBy(i => i.IsBookable).ThenBy(i => i.IsHidden);
        SetOrder<LedgerType>().ThenBy(i => i.IsAsset).ThenBy(i => i.IsRevenue).ThenBy(i => i.IsExpense).ThenBy(i => i.IsLiability);
        // Origin and OffsetAccount come before FiledDate and the Debit and Credit amounts, with
        // Remarks placed last.
        SetOrder<Mutation>().ThenBy(i => i.Origin).ThenBy(i => i.OffsetAccount).ThenBy(i => i.FiledDate).ThenBy(i => i.Debit).ThenBy(i => i.Credit).ThenBy(i => i.Remarks);
    }
}

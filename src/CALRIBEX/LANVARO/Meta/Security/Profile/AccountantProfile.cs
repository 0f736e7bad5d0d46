/*
 * Grants an accountant role its permissions, type by type, inside a single Configure override.
 * Each Set or SetPoco call starts a fluent chain of allow, deny and filter rules for one model
 * type. Five named sub-selections of Ledger are registered at the end. Types not named here get no
 * rules from this profile.
 */
using System;
using CALRIBEX.LANVARO.Security.AccessPolicy;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Meta.Security.Filter.Accounting;
using CALRIBEX.LANVARO.Model.Telegram;

namespace CALRIBEX.LANVARO.Meta.Security.Profile
{
    public class AccountantProfile : CodedAccessProfile
    {
        protected override void Configure()
        {
            Set<IDebitor>().AllowAllRead();
            Set<ICreditor>().AllowAllRead();
            Set<ITelegramUser>().AllowAllRead();

            Set<GeneralActivity>().AllowAllCreate().AllowAllUpdate().AllowArchive();


            // Ledgers can be read, archived and changed through five named operations, including
            // the static Transfer. Settings, Type and Bank are withheld from reading. The
            // registered filter keeps only ledgers whose Settings are not archived.
            Set<Ledger>()
                .AllowMethod(i => Ledger.Transfer(null, null, 0, 0, null))
                .AllowMethod(i => i.AddEquity(null, 0, null))
                .AllowMethod(i => i.FileLiabilityCorrection(false, DateTime.Now, null, 0, null))
                .AllowMethod(i => i.AddInterest(false, DateTime.Now, 0))
                .AllowMethod(i => i.AddBankCosts(false, DateTime.Now, 0)).AllowAllRead()
                .DenyRead(i => i.Settings)
                .DenyRead(i => i.Type)
                .DenyRead(i => i.Bank)
                .AllowArchive()


                .RegisterFilter(i => !i.Settings.IsArchived);

            // Mutations are readable, but their back-reference to the owning Ledger is withheld
            // from reading.
            SetPoco<LedgerMutation>()
                .AllowAllRead()
                .DenyRead(i => i.Ledger);

            SetPoco<ScheduledPayment>()
                .AllowAllUpdate()
                .AllowAllCreate();

            // Journals can be read and declined but not deleted. The NonDeclinedExpenses filter is
            // applied on top of the read grant.
            Set<Journal>()
                .AllowMethod(i => i.Decline(string.Empty))
                .AllowAllRead()
                .RegisterFilter<NonDeclinedExpenses>()
                .DenyDelete()
              ;

            Set<Bank>()
                .AllowAllCreate().AllowAllUpdate();

            // Expenses list the creatable and updatable members one by one rather than granting
            // all of them, so any member added later needs its own line here. Refile is denied,
            // while approve, decline and the static open-by-creditor export are allowed. Deletion
            // is denied.
            Set<Expense>()
                       .DenyMethod(i => i.Refile())
                       .AllowMethod(i => Expense.ExportOpenGroupedByCreditor())
                       .AllowMethod(i => i.Approve(null, 0))
                       .AllowMethod(i => i.Decline(string.Empty))
                       .AllowUpdate(i => i.Status.IsSetup)
                       .AllowUpdate(i => i.NoWithholdingTax)
                       .AllowUpdate(i => i.Activity)
                       .AllowUpdate(i => i.Description)
                       .AllowUpdate(i => i.Expenses)
                       .AllowUpdate(i => i.Creditor)
                       .AllowUpdate(i => i.Liabilities)


                       .AllowCreate(i => i.Activity)
                       .AllowCreate(i => i.Description)
                       .AllowCreate(i => i.Creditor)
                       .AllowCreate(i => i.Status.IsSetup)
                       .AllowCreate(i => i.NoWithholdingTax)
                       .AllowCreate(i => i.Invoice)
                       .AllowCreate(i => i.Expenses)
                       .AllowCreate(i => i.Liabilities)
                       .AllowUpdate(i => i.Invoice)

                       .AllowAllRead()
                       .DenyDelete();

            // Payments can be approved and declined but not refiled, and they are fully creatable.
            Set<Payment>()
                .DenyMethod(i => i.Refile())
                .AllowMethod(i => i.Approve(null))
                .AllowMethod(i => i.Decline(string.Empty))
                .AllowUpdate(i => i.Payments)


                .AllowCreate(i => i.Payments)
                .AllowCreate(i => i.Invoice)

                .AllowUpdate(i => i.Invoice)
                .AllowAllRead()
                .AllowAllCreate()
               ;

            Set<TaxRate>().AllowAllRead();


            // Each call registers a Ledger subset under a label, backed by the type given as the
            // second argument.
            RegisterSubSelection<Ledger, AssetLedger>("Assets");
            RegisterSubSelection<Ledger, EquityLedger>("Equity");
            RegisterSubSelection<Ledger, RevenueLedgers>("Revenue");
            RegisterSubSelection<Ledger, ExpenseLedgers>("Expense");
            RegisterSubSelection<Ledger, LiabilityLedgers>("Liability");
        }
    }
}

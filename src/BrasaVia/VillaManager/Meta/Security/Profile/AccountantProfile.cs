/*
 * Grants the accountant role its rights on accounting types. Each Set or SetPoco call starts a
 * rule chain for one type, listing the methods that may be invoked and the reads, creates and
 * updates allowed, with denials written after the broad grants they narrow. The closing calls
 * register named Ledger sub-selections under fixed labels.
 */
using BrasaVia.VillaManager.Meta.Security.Filter.Accounting;
using BrasaVia.VillaManager.Model.Accounting;
using CALRIBEX.LANVARO.Security.AccessPolicy;
using System;

namespace BrasaVia.VillaManager.Meta.Security.Profile {
    public class AccountantProfile : CodedAccessProfile {
        protected override void Configure() {
            Set<GeneralActivity>()
                .AllowAllCreate()
                .AllowAllUpdate();

            // Ledger gets five callable operations, Transfer among them as a static call, and full
            // read access minus Settings, Type and Bank.
            Set<Ledger>()
                .AllowMethod(i => Ledger.Transfer(null, null, 0, 0, null))
                .AllowMethod(i => i.AddEquity(null, 0, null))
                .AllowMethod(i => i.FileCorrection(false, DateTime.Now, null, 0, null))
                .AllowMethod(i => i.AddInterest(false, DateTime.Now, 0))
                .AllowMethod(i => i.AddBankCosts(false, DateTime.Now, 0))
                .AllowAllRead()
                .DenyRead(i => i.Settings)
                .DenyRead(i => i.Type)
                .DenyRead(i => i.Bank)
                ;


            // Mutations are readable in full except their back reference to the owning Ledger.
            SetPoco<LedgerMutation>()
                .AllowAllRead()
                .DenyRead(i => i.Ledger)
                ;

            // Journal reads pass through the NonDeclinedExpenses filter, and deletion is denied.
            Set<Journal>()
                .AllowMethod(i => i.Decline(string.Empty))
                .AllowAllRead()
                .RegisterFilter<NonDeclinedExpenses>()
                .DenyDelete()
            ;

            Set<Bank>()
                .AllowAllCreate()
                .AllowAllUpdate()
            ;

            // Unlike Bank, Expense has no blanket update: only the listed members, including the
            // nested Status.IsSetup, may change, and new items may be created only under Expenses
            // and Liabilities.
            Set<Expense>()
                .AllowMethod(i => i.Refile())
                .AllowMethod(i => i.Approve(null, 0))
                .AllowMethod(i => i.ApproveAsLiability(null))
                .AllowMethod(i => i.Decline(string.Empty))
                .AllowUpdate(i => i.Status.IsSetup)
                .AllowUpdate(i => i.NoWithholdingTax)
                .AllowUpdate(i => i.Owner)

                .AllowUpdate(i => i.Description)
                .AllowUpdate(i => i.Expenses)
                .AllowUpdate(i => i.Creditor)

                .AllowUpdate(i => i.Liabilities)
                .AllowCreate(i => i.Expenses)
                .AllowCreate(i => i.Liabilities)
                .AllowAllRead()
                .DenyDelete()
            ;

            Set<Payment>()
                .AllowMethod(i => i.Refile())
                .AllowMethod(i => i.Finalize(null))
                .AllowMethod(i => i.Approve(null))
                .AllowMethod(i => i.ApproveAsRevenue(null))
                .AllowMethod(i => i.Decline(string.Empty))
                .AllowUpdate(i => i.Payments)
                .AllowCreate(i => i.Payments)
                .AllowAllRead()
                .AllowAllCreate()
            ;
            Set<TaxRate>()
                .AllowAllRead()
            ;
            // Each call names a subset of Ledger, chosen by the second type argument, under the
            // given label.
            RegisterSubSelection<Ledger, AssetLedger>("Assets");
            RegisterSubSelection<Ledger, EquityLedger>("Equity");
            RegisterSubSelection<Ledger, RevenueLedgers>("Revenue");
            RegisterSubSelection<Ledger, ExpenseLedgers>("Expense");
            RegisterSubSelection<Ledger, LiabilityLedgers>("Liability");
        }
    }
}

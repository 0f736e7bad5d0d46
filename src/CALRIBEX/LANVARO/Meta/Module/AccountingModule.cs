/*
 * Registers the accounting feature set with the application mapping: an icon library, title
 * translation, the Telegram image processor for expense receipts, security claims, report
 * generators, an accountant dashboard, a sorter, two access profiles, statistics providers and a
 * daily payment scheduler. All of this happens in Apply, which resolves the web application module
 * first because the dashboard is registered on it rather than on the mapping. The receipt renderer
 * and payment page base URL are separate fluent setters that hold state on the module instance.
 * RenderReceipt and GetPaymentPageBaseUrl hand that state back to other code.
 */
using System;
using CALRIBEX.LANVARO.Module;
using CALRIBEX.LANVARO.Mapping;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Statistics;
using CALRIBEX.LANVARO.Meta.Sorter;
using CALRIBEX.LANVARO.Meta.Statistics;
using CALRIBEX.LANVARO.Meta.Dashboard;
using CALRIBEX.LANVARO.Meta.Reporting;
using CALRIBEX.LANVARO.Meta.Security.Claim;
using CALRIBEX.LANVARO.Meta.Resources;
using CALRIBEX.LANVARO.Meta.Security.Profile;
using CALRIBEX.LANVARO.Meta.Bot.DocumentProcessor;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Module.Telegram;
using CALRIBEX.LANVARO.Meta.Workflow;

namespace CALRIBEX.LANVARO.Meta.Module
{
    /// <summary>
    /// Configuration is split between the fluent setters, which can be called before or after
    /// Apply, and Apply itself, which only reads the mapping and never touches the two stored
    /// fields.
    /// </summary>
    public class AccountingModule : CALRIBEX.LANVARO.Module.Module
    {
        
        /// <summary>
        /// One key shared by the dashboard provider, the accountant access policy and all three
        /// statistics providers, so changing it moves them together.
        /// </summary>
        public const string ACCOUNTANT_PROFILE = "accountant";
        /// <summary>
        /// Identifier under which the embedded SVG sprite "images/icons.svg" is registered in
        /// Apply.
        /// </summary>
        public const string ICON_LIBRARY = "accounting";

        /// <summary>
        /// Stays null until SetReceiptRenderer is called, and in that case RenderReceipt yields
        /// null.
        /// </summary>
        Func<Expense, FileContent> _expenseReceiptRenderer;
        /// <summary>
        /// Stays null until SetPaymentPageBaseUrl is called; read back through
        /// GetPaymentPageBaseUrl.
        /// </summary>
        string _paymentPageBaseUrl;

        /// <summary>
        /// Sets the method that renders out the receipt of a given expense.
        /// </summary>
        public AccountingModule SetReceiptRenderer(Func<Expense, FileContent> method)
        {
            _expenseReceiptRenderer = method;
            // Returning the module lets the receipt renderer and payment URL setters be chained.
            return this;
        }

        public AccountingModule SetPaymentPageBaseUrl(string url)
        {
            // Stored exactly as given, with no check or normalisation, so an empty or null value
            // is kept as is.
            _paymentPageBaseUrl = url;
            return this;
        }

        internal string GetPaymentPageBaseUrl()
        {
            return _paymentPageBaseUrl;
        }

        /// <summary>
        /// Renders the receipt of the specified expense using the previously set renderer.
        /// </summary>
        public FileContent RenderReceipt(Expense expense)
        {
            // Without a renderer the method returns null instead of throwing, so callers must
            // handle a missing receipt.
            if (_expenseReceiptRenderer != null)
            {
                return _expenseReceiptRenderer(expense);
            }
            else
            {
                return null;
            }
        }

        public override void Apply(ApplicationMappingConfiguration mapping)
        {
            // The web application module is needed later, only to attach the accountant dashboard
            // content provider.
            LANVAROWebApplication webModule = mapping.Modules.ResolveModule<LANVAROWebApplication>(true);

            mapping.Branding.SetEmbeddedIconLibrary(
                iconLibraryIdentifier: ICON_LIBRARY,
                resource: "images/icons.svg");

            // Title translations are registered with the model before the other registrations.
            mapping.Model.RegisterTitleTranslation<TitleTranslation>();

            // the telegram bot
            mapping.Modules.RegisterModule<TelegramModule>()
                .RegisterImageProcessor<ExpenseReceipt>();

            // register new claims
            mapping.Security.RegisterClaim<NewExpenseClaim>();
            mapping.Security.RegisterClaim<NewPaymentClaim>();
            mapping.Security.RegisterClaim<OpenPaymentClaim>();
            mapping.Security.RegisterClaim<ProcessingPaymentClaim>();
            mapping.Security.RegisterClaim<FinalizedPaymentClaim>();
            mapping.Security.RegisterClaim<OpenExpenseClaim>();
            mapping.Security.RegisterClaim<FinalizedExpenseClaim>();
            mapping.Security.RegisterClaim<UploadedExpenseClaim>();
            mapping.Security.RegisterClaim<NonBankLedgerClaim>();
            mapping.Security.RegisterClaim<NonLiabilityLedgerClaim>();
            mapping.Security.RegisterClaim<NonAssetLedgerClaim>();
            mapping.Security.RegisterClaim<NonEquityLedgerClaim>();
            mapping.Security.RegisterClaim<LedgerBalanceNotZeroClaim>();
            mapping.Security.RegisterClaim<ProcessingExpenseClaim>();

            // register reports
            mapping.Statistics.RegisterReportGenerator<AssetProgressReport>();
            mapping.Statistics.RegisterReportGenerator<AssetReport>();
            mapping.Statistics.RegisterReportGenerator<LiabilityProgressReport>();
            mapping.Statistics.RegisterReportGenerator<LiabilityReport>();
            mapping.Statistics.RegisterReportGenerator<BalanceReport>();
            mapping.Statistics.RegisterReportGenerator<SalesReport>();
            mapping.Statistics.RegisterReportGenerator<ExpenseReport>();
            mapping.Statistics.RegisterReportGenerator<TaxReport>();
            mapping.Statistics.RegisterReportGenerator<ProfitReport>();
            mapping.Statistics.RegisterReportGenerator<GeneralActivityPerformance>();

            // register meta dashboard
            webModule.RegisterDashboardContentProvider<AccountantDashboard>(ACCOUNTANT_PROFILE);

            // sorting
            mapping.Model.RegisterSorter<AccountingSorter>();

            // profiles
            mapping.Security.RegisterAccessPolicy<AccountantProfile>(ACCOUNTANT_PROFILE, "Accountant");
            // The tax manager profile uses a literal key, not a constant, so nothing else in this
            // module refers to it.
            mapping.Security.RegisterAccessPolicy<TaxRuleManagerProfile>("taxmanager", "Tax manager");

            mapping.Modules.RegisterModule<TelegramModule>()
                .RegisterImageProcessor<ExpenseReceipt>();

            // register statistics providers
            mapping.Statistics.RegisterCollectionStatisticsProvider<Ledger, AccountingStatisticsGenerator>(ACCOUNTANT_PROFILE);
            // Each general activity gets an instance statistics provider, and the general activity
            // collection gets its own provider on the next line, both under the accountant
            // profile.
            mapping.Statistics.RegisterInstanceStatisticsProvider<GeneralActivity, GeneralActivityStatisticsGenerator>(ACCOUNTANT_PROFILE);
            mapping.Statistics.RegisterCollectionStatisticsProvider<GeneralActivity, GeneralActivitiesStatisticsGenerator>(ACCOUNTANT_PROFILE);

            // register automatic payment scheduler
            mapping.Application.RegisterDailyProcess<PaymentScheduler>(3, 0);
        }
    }
}

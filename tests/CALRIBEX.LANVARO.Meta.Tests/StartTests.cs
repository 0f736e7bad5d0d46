/*
 * Loads the accounting module into a new Application and checks what it registers in the mapping
 * and in other modules. The counts and lists act as a tally. Adding or dropping a claim, access
 * policy, report generator, provider, sorter or daily process in the module makes this test fail
 * until the numbers here match.
 */
using System.Linq;
using CALRIBEX.LANVARO;
using CALRIBEX.LANVARO.Meta.Module;
using CALRIBEX.LANVARO.Meta.Security.Claim;
using CALRIBEX.LANVARO.Meta.Workflow;
using CALRIBEX.LANVARO.Module;
using CALRIBEX.LANVARO.Module.Telegram;
using Xunit;

// Application.Current is one per process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CALRIBEX.LANVARO.Meta.Tests
{
    public class StartTests
    {
        [Fact]
        public void ApplyRegistersTheModule()
        {
            var application = new Application();
            application.Load(new AccountingModule());
            var mapping = application.Mapping;

            // Pins the module assembly version, so any version change must be made here too.
            Assert.Equal(new System.Version(3, 3, 237, 0), typeof(AccountingModule).Assembly.GetName().Version);
            Assert.Equal(14, mapping.Security.Claims.Count());
            Assert.Contains(mapping.Security.Claims, i => i is LedgerBalanceNotZeroClaim);
            Assert.Contains(mapping.Security.Claims, i => i is ProcessingExpenseClaim);
            // Assert.Equal on sequences also checks order, so the policies must come out as
            // accountant, then taxmanager.
            Assert.Equal(new[] { "accountant", "taxmanager" }, mapping.Security.AccessPolicies.Select(i => i.Key));
            Assert.Equal(10, mapping.Statistics.ReportGenerators.Count());
            // Only providers for the accountant profile are counted here.
            Assert.Equal(3, mapping.Statistics.Providers.Count(i => i.Profile == AccountingModule.ACCOUNTANT_PROFILE));
            Assert.Single(application.ResolveModule<LANVAROWebApplication>(true).DashboardContentProviders, i => i.Key == "accountant");
            Assert.Single(mapping.Model.Sorters);
            Assert.Single(application.ResolveModule<TelegramModule>(true).ImageProcessors);
            Assert.Contains(AccountingModule.ICON_LIBRARY, mapping.Branding.IconLibraries.Keys);
            var process = Assert.Single(mapping.Application.DailyProcesses);
            // One tuple checks the process type and its 03:00 start time in a single assertion.
            Assert.Equal((typeof(PaymentScheduler), 3, 0), (process.Type, process.Hour, process.Minute));
        }
    }
}

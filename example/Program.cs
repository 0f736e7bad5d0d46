// Does the platform's part: starts the stand-in application, loads the accounting module, prints
// what it registered, runs the daily processes once, and ends.
using System;
using System.Linq;
using CALRIBEX.LANVARO;
using CALRIBEX.LANVARO.Meta.Module;
using CALRIBEX.LANVARO.Module;
using CALRIBEX.LANVARO.Module.Telegram;

// Constructing the Application makes it Application.Current and already loads
// LANVAROWebApplication, so the dashboard lookup below finds that module without a Load here.
var application = new Application();
// Load adds the module to the mapping and then runs its Apply on that mapping; loading a second
// module of the same type throws InvalidOperationException.
application.Load(new AccountingModule().SetPaymentPageBaseUrl("http://localhost:5000/payment"));

var mapping = application.Mapping;
Console.WriteLine("Modules: " + string.Join(", ", mapping.Modules.Items.Select(i => i.GetType().Name)));
Console.WriteLine("Claims: " + string.Join(", ", mapping.Security.Claims.Select(i => i.GetType().Name)));
foreach (var policy in mapping.Security.AccessPolicies)
    Console.WriteLine($"Access policy {policy.Key} ({policy.Title}): {policy.Profile.GetType().Name}");
// ReportGenerators holds types rather than instances, so Name is printed directly instead of
// GetType().Name.
Console.WriteLine("Report generators: " + string.Join(", ", mapping.Statistics.ReportGenerators.Select(i => i.Name)));
foreach (var provider in mapping.Statistics.Providers)
    Console.WriteLine($"Statistics for {provider.Profile}: {provider.Provider.Name} on {provider.Entity.Name}" + (provider.Collection ? " (collection)" : " (instance)"));
foreach (var dashboard in application.ResolveModule<LANVAROWebApplication>(true).DashboardContentProviders)
    Console.WriteLine($"Dashboard for {dashboard.Key}: {dashboard.Value.Name}");
Console.WriteLine("Sorters: " + string.Join(", ", mapping.Model.Sorters.Select(i => i.GetType().Name)));
// TitleTranslation stays null until a module calls RegisterTitleTranslation; the null-conditional
// then makes the line end after the colon.
Console.WriteLine("Title translation: " + mapping.Model.TitleTranslation?.Name);
foreach (var library in mapping.Branding.IconLibraries)
    Console.WriteLine($"Icon library {library.Key}: {library.Value.Length} characters");
// Program loads no TelegramModule itself, so with required true this throws unless a loaded
// module's Apply registered one.
Console.WriteLine("Telegram processors: " + string.Join(", ", application.ResolveModule<TelegramModule>(true).ImageProcessors.Select(i => i.Name)));
// Printed in registration order; RunDailyProcesses instead runs them ordered by Hour, then Minute.
foreach (var process in mapping.Application.DailyProcesses)
    Console.WriteLine($"Daily process {process.Type.Name} at {process.Hour:00}:{process.Minute:00}");

// Each process is created through its parameterless constructor and its Apply task is waited on,
// so a failure surfaces as an AggregateException and the closing line is never printed.
application.RunDailyProcesses();
Console.WriteLine("Daily processes ran.");

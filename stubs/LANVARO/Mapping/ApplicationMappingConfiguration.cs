// Stand-in for the platform: the mapping that modules register into. Registrations are keyed by
// type, so registering a type again changes nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Security.AccessPolicy;
using CALRIBEX.LANVARO.Security.Claim;
using CALRIBEX.LANVARO.Sorter;
using CALRIBEX.LANVARO.Statistics;
using CALRIBEX.LANVARO.Workflow;

namespace CALRIBEX.LANVARO.Mapping
{
    public class ApplicationMappingConfiguration
    {
        public ModuleMapping Modules { get; } = new ModuleMapping();

        public BrandingMapping Branding { get; } = new BrandingMapping();

        public ModelMapping Model { get; } = new ModelMapping();

        public SecurityMapping Security { get; } = new SecurityMapping();

        public StatisticsMapping Statistics { get; } = new StatisticsMapping();

        public ApplicationProcessMapping Application { get; } = new ApplicationProcessMapping();
    }

    public class ModuleMapping
    {
        private readonly List<CALRIBEX.LANVARO.Module.Module> _modules = new List<CALRIBEX.LANVARO.Module.Module>();

        public IEnumerable<CALRIBEX.LANVARO.Module.Module> Items => _modules;

        internal void Add(CALRIBEX.LANVARO.Module.Module module)
        {
            if (_modules.Any(i => i.GetType() == module.GetType()))
                throw new InvalidOperationException($"{module.GetType().Name} is loaded already.");
            _modules.Add(module);
        }

        public T RegisterModule<T>() where T : CALRIBEX.LANVARO.Module.Module, new()
        {
            var module = ResolveModule<T>(false);
            if (module == null)
            {
                module = new T();
                _modules.Add(module);
            }
            return module;
        }

        public T ResolveModule<T>(bool required) where T : CALRIBEX.LANVARO.Module.Module
        {
            var module = _modules.OfType<T>().FirstOrDefault();
            if (module == null && required)
                throw new InvalidOperationException($"The module {typeof(T).Name} is not loaded.");
            return module;
        }
    }

    public class BrandingMapping
    {
        public IDictionary<string, string> IconLibraries { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Reads the icon library from a resource embedded in the calling module's assembly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetEmbeddedIconLibrary(string iconLibraryIdentifier, string resource)
        {
            var assembly = Assembly.GetCallingAssembly();
            using (var stream = assembly.GetManifestResourceStream(resource))
            {
                if (stream == null)
                    throw new InvalidOperationException($"The resource {resource} is not embedded in {assembly.GetName().Name}.");
                using (var reader = new StreamReader(stream))
                    IconLibraries[iconLibraryIdentifier] = reader.ReadToEnd();
            }
        }
    }

    public class ModelMapping
    {
        private readonly List<ModelSorter> _sorters = new List<ModelSorter>();

        public Type TitleTranslation { get; private set; }

        public IEnumerable<ModelSorter> Sorters => _sorters;

        public void RegisterTitleTranslation<T>()
        {
            TitleTranslation = typeof(T);
        }

        public void RegisterSorter<T>() where T : ModelSorter, new()
        {
            if (_sorters.Any(i => i is T))
                return;
            var sorter = new T();
            sorter.Run();
            _sorters.Add(sorter);
        }
    }

    public class SecurityMapping
    {
        private readonly List<IClaim> _claims = new List<IClaim>();
        private readonly List<AccessPolicyRegistration> _policies = new List<AccessPolicyRegistration>();

        public IEnumerable<IClaim> Claims => _claims;

        public IEnumerable<AccessPolicyRegistration> AccessPolicies => _policies;

        public void RegisterClaim<T>() where T : IClaim, new()
        {
            if (!_claims.Any(i => i is T))
                _claims.Add(new T());
        }

        public void RegisterAccessPolicy<T>(string key, string title) where T : CodedAccessProfile, new()
        {
            if (_policies.Any(i => i.Profile is T))
                return;
            var profile = new T();
            profile.Run();
            _policies.Add(new AccessPolicyRegistration(key, title, profile));
        }

        /// <summary>
        /// The platform's part: what the profile allows for the entity, less what each claim that
        /// applies to it denies.
        /// </summary>
        public Access GetAccess(string profileKey, object entity)
        {
            var profile = GetProfile(profileKey);
            var rules = profile.GetRules(entity.GetType()).ToList();
            var denials = _claims.Where(i => i.AppliesTo(entity)).Select(i => i.Rules).ToList();
            return new Access(rules, denials);
        }

        /// <summary>
        /// The entities of T the profile shows: each of its filters for T, its base types and
        /// interfaces applied.
        /// </summary>
        public IList<T> GetVisible<T>(string profileKey)
        {
            return GetProfile(profileKey).ApplyFilters(EntityStore.Query<T>()).ToList();
        }

        public IList<T> GetSubSelection<T>(string profileKey, string name)
        {
            return GetProfile(profileKey).ApplySubSelection(name, EntityStore.Query<T>()).ToList();
        }

        private CodedAccessProfile GetProfile(string key)
        {
            var registration = _policies.SingleOrDefault(i => i.Key == key);
            if (registration == null)
                throw new InvalidOperationException($"No access policy is registered as {key}.");
            return registration.Profile;
        }
    }

    public class AccessPolicyRegistration
    {
        public AccessPolicyRegistration(string key, string title, CodedAccessProfile profile)
        {
            Key = key;
            Title = title;
            Profile = profile;
        }

        public string Key { get; }

        public string Title { get; }

        public CodedAccessProfile Profile { get; }
    }

    public class StatisticsMapping
    {
        private readonly List<Type> _generators = new List<Type>();
        private readonly List<StatisticsProviderRegistration> _providers = new List<StatisticsProviderRegistration>();

        public IEnumerable<Type> ReportGenerators => _generators;

        public IEnumerable<StatisticsProviderRegistration> Providers => _providers;

        public void RegisterReportGenerator<T>() where T : IReportGenerator, new()
        {
            if (!_generators.Contains(typeof(T)))
                _generators.Add(typeof(T));
        }

        public void RegisterCollectionStatisticsProvider<TEntity, TProvider>(string profile) where TProvider : StatisticsProvider, new()
        {
            Register(profile, typeof(TEntity), typeof(TProvider), true);
        }

        public void RegisterInstanceStatisticsProvider<TEntity, TProvider>(string profile) where TProvider : StatisticsProvider, new()
        {
            Register(profile, typeof(TEntity), typeof(TProvider), false);
        }

        private void Register(string profile, Type entity, Type provider, bool collection)
        {
            if (!_providers.Any(i => i.Profile == profile && i.Provider == provider))
                _providers.Add(new StatisticsProviderRegistration(profile, entity, provider, collection));
        }

        /// <summary>
        /// The platform's part: runs the profile's collection providers for the entity type.
        /// </summary>
        public IList<ProducedStatistic> GetCollectionStatistics<TEntity>(string profile, DateTime start, DateTime end)
        {
            return Produce(profile, typeof(TEntity), true, null, start, end);
        }

        /// <summary>
        /// The platform's part: runs the profile's instance providers for the entity.
        /// </summary>
        public IList<ProducedStatistic> GetInstanceStatistics(string profile, Entity entity, DateTime start, DateTime end)
        {
            return Produce(profile, entity.GetType(), false, entity, start, end);
        }

        private IList<ProducedStatistic> Produce(string profile, Type entityType, bool collection, Entity entity, DateTime start, DateTime end)
        {
            var result = new List<ProducedStatistic>();
            foreach (var registration in _providers.Where(i => i.Profile == profile && i.Collection == collection && i.Entity.IsAssignableFrom(entityType)))
            {
                var provider = (StatisticsProvider)Activator.CreateInstance(registration.Provider);
                foreach (var content in provider.GetContent())
                {
                    if (!_generators.Contains(content.Generator))
                        throw new InvalidOperationException($"The report generator {content.Generator.Name} is not registered.");
                    var generator = (IReportGenerator)Activator.CreateInstance(content.Generator);
                    result.Add(new ProducedStatistic(content, generator.Generate(new ContentPointer(entity), start, end, "web")));
                }
            }
            return result;
        }
    }

    public class StatisticsProviderRegistration
    {
        public StatisticsProviderRegistration(string profile, Type entity, Type provider, bool collection)
        {
            Profile = profile;
            Entity = entity;
            Provider = provider;
            Collection = collection;
        }

        public string Profile { get; }

        public Type Entity { get; }

        public Type Provider { get; }

        public bool Collection { get; }
    }

    public class ProducedStatistic
    {
        public ProducedStatistic(StatisticsContent content, Report report)
        {
            Content = content;
            Report = report;
        }

        public StatisticsContent Content { get; }

        public Report Report { get; }
    }

    public class ApplicationProcessMapping
    {
        private readonly List<DailyProcess> _dailyProcesses = new List<DailyProcess>();

        public IEnumerable<DailyProcess> DailyProcesses => _dailyProcesses;

        public void RegisterDailyProcess<T>(int hour, int minute) where T : IPackage, new()
        {
            if (!_dailyProcesses.Any(i => i.Type == typeof(T)))
                _dailyProcesses.Add(new DailyProcess(typeof(T), hour, minute));
        }
    }

    public class DailyProcess
    {
        public DailyProcess(Type type, int hour, int minute)
        {
            Type = type;
            Hour = hour;
            Minute = minute;
        }

        public Type Type { get; }

        public int Hour { get; }

        public int Minute { get; }
    }
}

// Stand-in for the platform: the application that loads modules, keeps their mapping and data, and
// runs the daily processes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CALRIBEX.LANVARO.Mapping;
using CALRIBEX.LANVARO.Model;

namespace CALRIBEX.LANVARO
{
    public class Application
    {
        private DateTime? _localDateTime;

        /// <summary>
        /// Starts a new application, which becomes Current, with an empty store and the platform's
        /// own web module loaded.
        /// </summary>
        public Application() : this(AppContext.BaseDirectory)
        {
        }

        public Application(string location)
        {
            Location = location;
            Store = new DataStore();
            ChannelManager = new ChannelManager();
            Mapping = new ApplicationMappingConfiguration();
            Current = this;
            Load(new CALRIBEX.LANVARO.Module.LANVAROWebApplication());
        }

        public static Application Current { get; private set; }

        /// <summary>
        /// The folder the application runs from.
        /// </summary>
        public string Location { get; }

        public ApplicationMappingConfiguration Mapping { get; }

        public ChannelManager ChannelManager { get; }

        internal DataStore Store { get; }

        /// <summary>
        /// The application's clock: the machine's local time unless set.
        /// </summary>
        public DateTime LocalDateTime
        {
            get { return _localDateTime ?? DateTime.Now; }
            set { _localDateTime = value; }
        }

        /// <summary>
        /// Registers the module and has it apply its registrations to the mapping.
        /// </summary>
        public T Load<T>(T module) where T : CALRIBEX.LANVARO.Module.Module
        {
            Mapping.Modules.Add(module);
            module.Apply(Mapping);
            return module;
        }

        public T ResolveModule<T>(bool required) where T : CALRIBEX.LANVARO.Module.Module
        {
            return Mapping.Modules.ResolveModule<T>(required);
        }

        /// <summary>
        /// A path under the application's folder; backslashes count as separators.
        /// </summary>
        public string ResolveLocation(string path)
        {
            return Path.Combine(Location, path.Replace('\\', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Runs each registered daily process once, in the order of their time of day.
        /// </summary>
        public void RunDailyProcesses()
        {
            foreach (var process in Mapping.Application.DailyProcesses.OrderBy(i => i.Hour).ThenBy(i => i.Minute))
            {
                ((CALRIBEX.LANVARO.Workflow.IPackage)Activator.CreateInstance(process.Type)).Apply().Wait();
            }
        }
    }

    /// <summary>
    /// Sends notices to the holders of a profile; the stand-in keeps each one so it can be read.
    /// </summary>
    public class ChannelManager
    {
        public IList<Broadcast> Broadcasts { get; } = new List<Broadcast>();

        public void Broadcast(string profile, IEntity entity, string text)
        {
            Broadcasts.Add(new Broadcast(profile, entity, text));
        }
    }

    public class Broadcast
    {
        public Broadcast(string profile, IEntity entity, string text)
        {
            Profile = profile;
            Entity = entity;
            Text = text;
        }

        public string Profile { get; }

        public IEntity Entity { get; }

        public string Text { get; }
    }

    /// <summary>
    /// Points at the entity a filter or report runs for.
    /// </summary>
    public class ContentPointer
    {
        public ContentPointer(Entity entity)
        {
            if (entity != null)
            {
                Identifier = entity.ID;
                IsStored = entity.IsSaved;
            }
        }

        public long Identifier { get; }

        public bool IsStored { get; }
    }
}

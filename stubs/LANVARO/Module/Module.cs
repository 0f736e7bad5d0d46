// Stand-in for the platform: modules, the platform's own web module and the Telegram module.
using System;
using System.Collections.Generic;
using System.Linq;
using CALRIBEX.LANVARO.Mapping;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Telegram;

namespace CALRIBEX.LANVARO.Module
{
    public abstract class Module
    {
        /// <summary>
        /// Registers what the module offers.
        /// </summary>
        public virtual void Apply(ApplicationMappingConfiguration mapping)
        {
        }
    }

    /// <summary>
    /// The platform's web module, always loaded; it holds the dashboards per profile.
    /// </summary>
    public class LANVAROWebApplication : Module
    {
        private readonly List<KeyValuePair<string, Type>> _dashboardProviders = new List<KeyValuePair<string, Type>>();

        public IEnumerable<KeyValuePair<string, Type>> DashboardContentProviders => _dashboardProviders;

        public void RegisterDashboardContentProvider<T>(string profile) where T : IDashboardContentProvider, new()
        {
            if (!_dashboardProviders.Any(i => i.Key == profile && i.Value == typeof(T)))
                _dashboardProviders.Add(new KeyValuePair<string, Type>(profile, typeof(T)));
        }

        /// <summary>
        /// The dashboard of a profile: the queries of each of its providers.
        /// </summary>
        public IList<DashboardQuery> GetDashboard(string profile)
        {
            var data = new DashboardData();
            foreach (var provider in _dashboardProviders.Where(i => i.Key == profile))
                ((IDashboardContentProvider)Activator.CreateInstance(provider.Value)).SetDetails(data);
            return data.Queries;
        }
    }
}

namespace CALRIBEX.LANVARO.Module.Telegram
{
    /// <summary>
    /// Hands incoming chat messages to the registered processors.
    /// </summary>
    public class TelegramModule : CALRIBEX.LANVARO.Module.Module
    {
        private readonly List<Type> _imageProcessors = new List<Type>();

        public IEnumerable<Type> ImageProcessors => _imageProcessors;

        public TelegramModule RegisterImageProcessor<T>() where T : IDocumentProcessor, new()
        {
            if (!_imageProcessors.Contains(typeof(T)))
                _imageProcessors.Add(typeof(T));
            return this;
        }

        /// <summary>
        /// A message with a photo or a document goes to each image processor once.
        /// </summary>
        public void Receive(IChannel channel, Message message)
        {
            if (message.Type != MessageType.Photo && message.Type != MessageType.Document)
                return;

            foreach (var processor in _imageProcessors)
                ((IDocumentProcessor)Activator.CreateInstance(processor)).Process(channel, message);
        }
    }
}

// Stand-in for the platform: dashboard content registered by modules.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;

namespace CALRIBEX.LANVARO.Model
{
    public interface IDashboardContentProvider
    {
        void SetDetails(DashboardData context);
    }

    public class DashboardData
    {
        public IList<DashboardQuery> Queries { get; } = new List<DashboardQuery>();

        /// <summary>
        /// Lists the stored entities of T that match the filter, written in Dynamic LINQ.
        /// </summary>
        public void RegisterQuery<T>(string title, string description, string filter)
        {
            Queries.Add(new DashboardQuery(typeof(T), title, description, filter));
        }
    }

    public class DashboardQuery
    {
        public DashboardQuery(Type type, string title, string description, string filter)
        {
            Type = type;
            Title = title;
            Description = description;
            Filter = filter;
        }

        public Type Type { get; }

        public string Title { get; }

        public string Description { get; }

        public string Filter { get; }

        /// <summary>
        /// The entities the query lists now.
        /// </summary>
        public IList<object> Run()
        {
            var query = EntityStore.Query(Type);
            return query.Where(Filter).Cast<object>().ToList();
        }
    }
}

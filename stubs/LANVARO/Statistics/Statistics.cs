// Stand-in for the platform: reports and the statistics content built from them.
using System;
using System.Collections.Generic;

namespace CALRIBEX.LANVARO.Statistics
{
    public interface IReportGenerator
    {
        Report Generate(ContentPointer pointer, DateTime start, DateTime end, string channel);
    }

    public class Report
    {
        public string ValueFormatString { get; set; }

        public IList<string> Labels { get; } = new List<string>();

        public IList<ReportDataSet> DataSets { get; } = new List<ReportDataSet>();

        public double TotalAmount { get; set; }

        /// <summary>
        /// Shown instead of TotalAmount when set.
        /// </summary>
        public string TotalAmountLabel { get; set; }

        public void AddLabel(string label)
        {
            Labels.Add(label);
        }

        public ReportDataSet AddDataSet(string label)
        {
            var dataSet = new ReportDataSet(label);
            DataSets.Add(dataSet);
            return dataSet;
        }
    }

    public class ReportDataSet
    {
        public ReportDataSet(string label)
        {
            Label = label;
        }

        public string Label { get; }

        public IList<double> Values { get; } = new List<double>();

        public ReportDataSet AddValue(double value)
        {
            Values.Add(value);
            return this;
        }
    }

    public abstract class StatisticsProvider
    {
        public abstract IEnumerable<StatisticsContent> GetContent();
    }

    /// <summary>
    /// One item of a statistics page: how it is shown, its title and the report behind it.
    /// </summary>
    public class StatisticsContent
    {
        public StatisticsContent(string kind, string title, Type generator)
        {
            Kind = kind;
            Title = title;
            Generator = generator;
        }

        public string Kind { get; }

        public string Title { get; }

        public Type Generator { get; }
    }

    public class StatisticsContentBuilder
    {
        private readonly List<StatisticsContent> _content = new List<StatisticsContent>();

        public StatisticsContentBuilder AddKPI<T>(string title) where T : IReportGenerator
        {
            return Add<T>("kpi", title);
        }

        public StatisticsContentBuilder AddLineChart<T>(string title) where T : IReportGenerator
        {
            return Add<T>("line-chart", title);
        }

        public StatisticsContentBuilder AddBreakdown<T>(string title) where T : IReportGenerator
        {
            return Add<T>("breakdown", title);
        }

        public StatisticsContentBuilder AddBarChart<T>(string title) where T : IReportGenerator
        {
            return Add<T>("bar-chart", title);
        }

        public StatisticsContentBuilder AddTotals<T>(string title) where T : IReportGenerator
        {
            return Add<T>("totals", title);
        }

        public IEnumerable<StatisticsContent> GetContent()
        {
            return _content;
        }

        private StatisticsContentBuilder Add<T>(string kind, string title)
        {
            _content.Add(new StatisticsContent(kind, title, typeof(T)));
            return this;
        }
    }

    public interface ICollectionStatisticsProvider
    {
        List<ContentAggregatorStatistic> GetStatistics();
    }

    public class ContentAggregatorStatistic
    {
    }
}

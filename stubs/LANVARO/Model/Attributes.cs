// Stand-in for the platform: the model's attributes, markers holding the arguments the module passes.
using System;

namespace CALRIBEX.LANVARO.Model.Attribute
{
    public enum Availability
    {
        Never,
        Hidden,
        View,
        Manual,
        ForInsert,
        ForAll
    }

    public enum OrderByMode
    {
        Ascending,
        Descending
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PersistedEntityAttribute : System.Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PersistedPocoAttribute : System.Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PersistedStateAttribute : System.Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class GlobalSearchAttribute : System.Attribute
    {
    }

    public class SearchableAttribute : System.Attribute
    {
    }

    public class RequiredAttribute : System.Attribute
    {
    }

    public class DefaultOutputAttribute : System.Attribute
    {
    }

    public class InsertPathAttribute : System.Attribute
    {
    }

    public class QuickFilterAttribute : System.Attribute
    {
    }

    public class ModelExportAttribute : System.Attribute
    {
    }

    public class DefaultSortValueAttribute : System.Attribute
    {
        public OrderByMode Mode { get; set; }
    }

    public class FormatStringAttribute : System.Attribute
    {
        public FormatStringAttribute(string format)
        {
            Format = format;
        }

        public string Format { get; }
    }

    public class PropertyContextAttribute : System.Attribute
    {
        public PropertyContextAttribute(string context)
        {
            Context = context;
        }

        public string Context { get; }
    }

    public class AvailabilityAttribute : System.Attribute
    {
        public AvailabilityAttribute()
        {
        }

        public AvailabilityAttribute(Availability availability)
        {
            Availability = availability;
        }

        public Availability? Availability { get; }
    }

    /// <summary>
    /// Offers the member only while the named member has the given value.
    /// </summary>
    public class ConditionalAvailabilityAttribute : System.Attribute
    {
        public ConditionalAvailabilityAttribute(string member, object value)
        {
            Member = member;
            Value = value;
        }

        public string Member { get; }

        public object Value { get; }
    }

    /// <summary>
    /// Limits the choices for a member or parameter to what the data filter lets through.
    /// </summary>
    public class FilterAttribute : System.Attribute
    {
        public FilterAttribute(Type filter)
        {
            Filter = filter;
        }

        public Type Filter { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ModelMethodAttribute : System.Attribute
    {
        public string GroupName { get; set; }

        public string ConfirmMessage { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ModuleItemAttribute : System.Attribute
    {
        public ModuleItemAttribute(string module, string item)
        {
            Module = module;
            Item = item;
        }

        public string Module { get; }

        public string Item { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SettingsItemAttribute : System.Attribute
    {
        public SettingsItemAttribute(string group, string item)
        {
            Group = group;
            Item = item;
        }

        public string Group { get; }

        public string Item { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ArtworkAttribute : System.Attribute
    {
        public ArtworkAttribute(string library, string icon)
        {
            Library = library;
            Icon = icon;
        }

        public string Library { get; }

        public string Icon { get; }
    }
}

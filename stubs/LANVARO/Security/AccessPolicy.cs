// Stand-in for the platform: coded access policies, claims, and what they allow together.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using CALRIBEX.LANVARO.Model.DataFilter;

namespace CALRIBEX.LANVARO.Security.AccessPolicy
{
    /// <summary>
    /// The rules recorded for one type: allow (true) or deny (false) per method and per member.
    /// </summary>
    public class AccessRules
    {
        internal AccessRules(Type type)
        {
            Type = type;
        }

        public Type Type { get; }

        public IDictionary<string, bool> Methods { get; } = new Dictionary<string, bool>();

        public IDictionary<string, bool> Read { get; } = new Dictionary<string, bool>();

        public IDictionary<string, bool> Update { get; } = new Dictionary<string, bool>();

        public IDictionary<string, bool> Create { get; } = new Dictionary<string, bool>();

        public bool? AllRead { get; internal set; }

        public bool? AllCreate { get; internal set; }

        public bool? AllUpdate { get; internal set; }

        public bool? Delete { get; internal set; }

        public bool? Archive { get; internal set; }

        /// <summary>
        /// Filters on what the profile shows: expressions and data filter types.
        /// </summary>
        public IList<object> Filters { get; } = new List<object>();
    }

    public class CodedAccessPolicyBuilder<T>
    {
        internal CodedAccessPolicyBuilder()
        {
        }

        public AccessRules Rules { get; } = new AccessRules(typeof(T));

        public CodedAccessPolicyBuilder<T> AllowMethod(Expression<Action<T>> call)
        {
            Rules.Methods[MemberPath.MethodOf(call)] = true;
            return this;
        }

        public CodedAccessPolicyBuilder<T> DenyMethod(Expression<Action<T>> call)
        {
            Rules.Methods[MemberPath.MethodOf(call)] = false;
            return this;
        }

        public CodedAccessPolicyBuilder<T> DenyRead(Expression<Func<T, object>> member)
        {
            Rules.Read[MemberPath.Of(member)] = false;
            return this;
        }

        public CodedAccessPolicyBuilder<T> AllowUpdate(Expression<Func<T, object>> member)
        {
            Rules.Update[MemberPath.Of(member)] = true;
            return this;
        }

        public CodedAccessPolicyBuilder<T> DenyUpdate(Expression<Func<T, object>> member)
        {
            Rules.Update[MemberPath.Of(member)] = false;
            return this;
        }

        public CodedAccessPolicyBuilder<T> AllowCreate(Expression<Func<T, object>> member)
        {
            Rules.Create[MemberPath.Of(member)] = true;
            return this;
        }

        public CodedAccessPolicyBuilder<T> AllowAllRead()
        {
            Rules.AllRead = true;
            return this;
        }

        public CodedAccessPolicyBuilder<T> AllowAllCreate()
        {
            Rules.AllCreate = true;
            return this;
        }

        public CodedAccessPolicyBuilder<T> AllowAllUpdate()
        {
            Rules.AllUpdate = true;
            return this;
        }

        public CodedAccessPolicyBuilder<T> DenyAllUpdate()
        {
            Rules.AllUpdate = false;
            return this;
        }

        public CodedAccessPolicyBuilder<T> DenyDelete()
        {
            Rules.Delete = false;
            return this;
        }

        public CodedAccessPolicyBuilder<T> AllowArchive()
        {
            Rules.Archive = true;
            return this;
        }

        public CodedAccessPolicyBuilder<T> DenyArchive()
        {
            Rules.Archive = false;
            return this;
        }

        public CodedAccessPolicyBuilder<T> RegisterFilter(Expression<Func<T, bool>> filter)
        {
            Rules.Filters.Add(filter);
            return this;
        }

        public CodedAccessPolicyBuilder<T> RegisterFilter<TFilter>() where TFilter : EntityDataFilter<T>, new()
        {
            Rules.Filters.Add(typeof(TFilter));
            return this;
        }
    }

    /// <summary>
    /// A profile: the rules it sets per type, and its named sub-selections.
    /// </summary>
    public abstract class CodedAccessProfile
    {
        private readonly Dictionary<Type, AccessRules> _rules = new Dictionary<Type, AccessRules>();
        private readonly Dictionary<Type, object> _builders = new Dictionary<Type, object>();
        private readonly Dictionary<string, KeyValuePair<Type, Type>> _subSelections = new Dictionary<string, KeyValuePair<Type, Type>>();

        protected abstract void Configure();

        internal void Run()
        {
            Configure();
        }

        public IEnumerable<string> SubSelections => _subSelections.Keys;

        protected CodedAccessPolicyBuilder<T> Set<T>()
        {
            if (!_builders.TryGetValue(typeof(T), out var builder))
            {
                var created = new CodedAccessPolicyBuilder<T>();
                _builders[typeof(T)] = builder = created;
                _rules[typeof(T)] = created.Rules;
            }
            return (CodedAccessPolicyBuilder<T>)builder;
        }

        protected CodedAccessPolicyBuilder<T> SetPoco<T>()
        {
            return Set<T>();
        }

        protected void RegisterSubSelection<TEntity, TFilter>(string name) where TFilter : EntityDataFilter<TEntity>, new()
        {
            _subSelections[name] = new KeyValuePair<Type, Type>(typeof(TEntity), typeof(TFilter));
        }

        /// <summary>
        /// The rules for the type, its base types and its interfaces.
        /// </summary>
        public IEnumerable<AccessRules> GetRules(Type type)
        {
            return _rules.Values.Where(i => i.Type.IsAssignableFrom(type));
        }

        internal IQueryable<T> ApplyFilters<T>(IQueryable<T> query)
        {
            foreach (var rules in GetRules(typeof(T)))
            {
                foreach (var filter in rules.Filters)
                {
                    query = filter is Type type
                        ? ApplyDataFilter(type, query)
                        : Where(query, (LambdaExpression)filter);
                }
            }
            return query;
        }

        internal IQueryable<T> ApplySubSelection<T>(string name, IQueryable<T> query)
        {
            return ApplyDataFilter(_subSelections[name].Value, ApplyFilters(query));
        }

        private static IQueryable<T> ApplyDataFilter<T>(Type filterType, IQueryable<T> query)
        {
            var filter = (IEntityDataFilter)Activator.CreateInstance(filterType);
            return filter.Apply(new ContentPointer(null), query).Cast<T>();
        }

        private static IQueryable<T> Where<T>(IQueryable<T> query, LambdaExpression filter)
        {
            var item = Expression.Parameter(typeof(T));
            var body = Expression.Invoke(filter, Expression.Convert(item, filter.Parameters[0].Type));
            return query.Where(Expression.Lambda<Func<T, bool>>(body, item));
        }
    }

    /// <summary>
    /// What a profile may do with one entity, once the claims that apply to it are taken off.
    /// </summary>
    public class Access
    {
        private readonly IList<AccessRules> _rules;
        private readonly IList<AccessRules> _denials;

        public Access(IList<AccessRules> rules, IList<AccessRules> denials)
        {
            _rules = rules;
            _denials = denials;
        }

        public bool CanCall(string method)
        {
            return Decide(i => Lookup(i.Methods, method));
        }

        public bool CanRead(string member)
        {
            return Decide(i => Lookup(i.Read, member) ?? i.AllRead);
        }

        public bool CanUpdate(string member)
        {
            return Decide(i => Lookup(i.Update, member) ?? i.AllUpdate);
        }

        public bool CanCreate(string member)
        {
            return Decide(i => Lookup(i.Create, member) ?? i.AllCreate);
        }

        /// <summary>
        /// A type the profile sets rules for may be deleted unless a rule denies it.
        /// </summary>
        public bool CanDelete()
        {
            return _rules.Count > 0 && Decide(i => i.Delete ?? true);
        }

        public bool CanArchive()
        {
            return Decide(i => i.Archive);
        }

        /// <summary>
        /// A deny anywhere wins; otherwise an allow of the profile is needed.
        /// </summary>
        private bool Decide(Func<AccessRules, bool?> rule)
        {
            if (_denials.Any(i => rule(i) == false))
                return false;
            var answers = _rules.Select(rule).ToList();
            return !answers.Contains(false) && answers.Contains(true);
        }

        private static bool? Lookup(IDictionary<string, bool> rules, string key)
        {
            return rules.TryGetValue(key, out var value) ? value : (bool?)null;
        }
    }

    public static class MemberPath
    {
        /// <summary>
        /// The member path a lambda reads, such as "Status.ReceivedDate".
        /// </summary>
        public static string Of(LambdaExpression member)
        {
            var body = member.Body;
            if (body is UnaryExpression unary && unary.NodeType == ExpressionType.Convert)
                body = unary.Operand;
            var names = new List<string>();
            while (body is MemberExpression access)
            {
                names.Insert(0, access.Member.Name);
                body = access.Expression;
            }
            return string.Join(".", names);
        }

        /// <summary>
        /// The name of the method a lambda calls; static methods too.
        /// </summary>
        public static string MethodOf(LambdaExpression call)
        {
            return ((MethodCallExpression)call.Body).Method.Name;
        }
    }
}

namespace CALRIBEX.LANVARO.Security.Claim
{
    using CALRIBEX.LANVARO.Security.AccessPolicy;

    public interface IClaim
    {
        Type EntityType { get; }

        /// <summary>
        /// What the claim denies.
        /// </summary>
        AccessRules Rules { get; }

        bool AppliesTo(object entity);
    }

    /// <summary>
    /// Denies what Set records for each entity of T that is in the state CanApply checks.
    /// </summary>
    public abstract class Claim<T> : IClaim
    {
        private AccessRules _rules;

        protected abstract bool CanApply(T entity);

        protected abstract void Set(CodedAccessPolicyBuilder<T> policy);

        public Type EntityType => typeof(T);

        public AccessRules Rules
        {
            get
            {
                if (_rules == null)
                {
                    var builder = new CodedAccessPolicyBuilder<T>();
                    Set(builder);
                    _rules = builder.Rules;
                }
                return _rules;
            }
        }

        public bool AppliesTo(object entity)
        {
            return entity is T typed && CanApply(typed);
        }
    }
}

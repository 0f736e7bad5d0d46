// Stand-in for the platform: the in-memory store behind EntityStore, PocoStore and EntityHelper.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace CALRIBEX.LANVARO.Model
{
    public static class EntityStore
    {
        /// <summary>
        /// All stored entities of type T, a base class or an interface included; each run of the
        /// query reads the store as it is then.
        /// </summary>
        public static IQueryable<T> Query<T>()
        {
            return Application.Current.Store.Query<T>();
        }

        /// <summary>
        /// The query of a type known only at run time.
        /// </summary>
        internal static IQueryable Query(Type type)
        {
            return (IQueryable)typeof(EntityStore).GetMethod(nameof(Query), Type.EmptyTypes).MakeGenericMethod(type).Invoke(null, null);
        }

        public static T Load<T>(long id) where T : IEntity
        {
            return Query<T>().SingleOrDefault(i => i.ID == id);
        }
    }

    public static class PocoStore
    {
        public static IQueryable<T> Query<T>()
        {
            return Application.Current.Store.Query<T>();
        }
    }

    public static class EntityHelper
    {
        public static void Save(Entity entity)
        {
            Save(entity, true);
        }

        /// <summary>
        /// The stand-in does not check required members, so validate changes nothing here.
        /// </summary>
        public static void Save(Entity entity, bool validate)
        {
            Application.Current.Store.Save(entity);
        }

        public static void Delete(Entity entity)
        {
            entity.OnBeforeDelete();
            Application.Current.Store.Remove(entity);
        }
    }

    /// <summary>
    /// One application's data, kept in memory.
    /// </summary>
    internal class DataStore
    {
        private readonly List<object> _items = new List<object>();
        private long _lastId;
        private DateTime _lastCreated;

        internal IQueryable<T> Query<T>()
        {
            return new StoreQuery<T>(new StoreQueryProvider(this));
        }

        internal IQueryable<T> Snapshot<T>()
        {
            return _items.OfType<T>().ToList().AsQueryable();
        }

        internal void Add(object item)
        {
            if (!_items.Contains(item))
                _items.Add(item);
        }

        internal void Remove(object item)
        {
            _items.Remove(item);
        }

        /// <summary>
        /// A new entity gets its CreatedDate and ID, then OnCreating runs, then OnSaving; creation
        /// times always increase, so entities made in the same tick stay in order.
        /// </summary>
        internal void Save(Entity entity)
        {
            if (!entity.IsSaved)
            {
                var now = DateTime.UtcNow;
                _lastCreated = now > _lastCreated ? now : _lastCreated.AddTicks(1);
                entity.CreatedDate = _lastCreated;
                entity.ID = ++_lastId;
                entity.OnCreating();
            }
            FillCollections(entity);
            entity.OnSaving(new UpdateChangeContext());
            entity.IsSaved = true;
            Add(entity);
        }

        /// <summary>
        /// As the platform's database gives a stored entity empty collections rather than none, a
        /// persisted collection left null is set to an empty one.
        /// </summary>
        private static void FillCollections(Entity entity)
        {
            foreach (var property in entity.GetType().GetProperties())
            {
                var type = property.PropertyType;
                if (!type.IsGenericType || !property.CanWrite || property.GetValue(entity) != null || !property.IsDefined(typeof(Attribute.PersistedStateAttribute), true))
                    continue;
                var definition = type.GetGenericTypeDefinition();
                if (definition == typeof(ISet<>))
                    property.SetValue(entity, Activator.CreateInstance(typeof(HashSet<>).MakeGenericType(type.GetGenericArguments())));
                else if (definition == typeof(IList<>) || definition == typeof(ICollection<>))
                    property.SetValue(entity, Activator.CreateInstance(typeof(List<>).MakeGenericType(type.GetGenericArguments())));
            }
        }
    }

    /// <summary>
    /// The start of a query: the store's items of one type.
    /// </summary>
    internal interface IStoreRoot
    {
        IQueryable Snapshot();
    }

    internal class StoreQuery<T> : IOrderedQueryable<T>, IStoreRoot
    {
        private readonly StoreQueryProvider _provider;

        internal StoreQuery(StoreQueryProvider provider)
        {
            _provider = provider;
            Expression = Expression.Constant(this);
        }

        internal StoreQuery(StoreQueryProvider provider, Expression expression)
        {
            _provider = provider;
            Expression = expression;
        }

        public Type ElementType => typeof(T);

        public Expression Expression { get; }

        public IQueryProvider Provider => _provider;

        public IQueryable Snapshot()
        {
            return _provider.Store.Snapshot<T>();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return new EnumerableQuery<T>(_provider.Prepare(Expression)).AsEnumerable().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Runs queries over a snapshot of the store. Like the platform's database, a member path
    /// through a null reference, or a missing collection, makes a condition false (and a selected
    /// value its default) instead of throwing.
    /// </summary>
    internal class StoreQueryProvider : IQueryProvider
    {
        internal StoreQueryProvider(DataStore store)
        {
            Store = store;
        }

        internal DataStore Store { get; }

        /// <summary>
        /// Runs a prepared expression in memory.
        /// </summary>
        private static IQueryProvider Executor => new EnumerableQuery<object>(Array.Empty<object>());

        public IQueryable CreateQuery(Expression expression)
        {
            var elementType = expression.Type.GetInterfaces().Concat(new[] { expression.Type })
                .First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IQueryable<>))
                .GetGenericArguments()[0];
            return (IQueryable)Activator.CreateInstance(typeof(StoreQuery<>).MakeGenericType(elementType),
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new object[] { this, expression }, null);
        }

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
        {
            return new StoreQuery<TElement>(this, expression);
        }

        public object Execute(Expression expression)
        {
            return Executor.Execute(Prepare(expression));
        }

        public TResult Execute<TResult>(Expression expression)
        {
            return Executor.Execute<TResult>(Prepare(expression));
        }

        internal Expression Prepare(Expression expression)
        {
            return new NullSafeRewriter().Visit(expression);
        }

        private class NullSafeRewriter : ExpressionVisitor
        {
            protected override Expression VisitConstant(ConstantExpression node)
            {
                return node.Value is IStoreRoot root ? Expression.Constant(root.Snapshot()) : node;
            }

            protected override Expression VisitUnary(UnaryExpression node)
            {
                if (node.NodeType == ExpressionType.Quote && node.Operand is LambdaExpression lambda)
                {
                    var body = Visit(lambda.Body);
                    var fallback = Expression.Default(body.Type);
                    var safe = Expression.TryCatch(body,
                        Expression.Catch(typeof(NullReferenceException), fallback),
                        Expression.Catch(typeof(ArgumentNullException), fallback),
                        Expression.Catch(typeof(InvalidOperationException), fallback));
                    return Expression.Quote(Expression.Lambda(lambda.Type, safe, lambda.Parameters));
                }
                return base.VisitUnary(node);
            }
        }
    }
}

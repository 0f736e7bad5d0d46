// Stand-in for the platform: the order of model types and of each type's members.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using CALRIBEX.LANVARO.Security.AccessPolicy;

namespace CALRIBEX.LANVARO.Sorter
{
    public abstract class ModelSorter
    {
        private readonly List<Type> _typeOrder = new List<Type>();
        private readonly Dictionary<Type, List<string>> _memberOrder = new Dictionary<Type, List<string>>();

        protected abstract void Sort();

        internal void Run()
        {
            Sort();
        }

        public IReadOnlyList<Type> TypeOrder => _typeOrder;

        public IReadOnlyList<string> GetMemberOrder(Type type)
        {
            return _memberOrder.TryGetValue(type, out var order) ? order : new List<string>();
        }

        protected TypeOrder SetOrder()
        {
            return new TypeOrder(_typeOrder);
        }

        /// <summary>
        /// Orders the members of T; a later call for the same type goes on from the order already
        /// there.
        /// </summary>
        protected MemberOrder<T> SetOrder<T>()
        {
            if (!_memberOrder.TryGetValue(typeof(T), out var order))
                _memberOrder[typeof(T)] = order = new List<string>();
            return new MemberOrder<T>(order);
        }
    }

    public class TypeOrder
    {
        private readonly List<Type> _order;

        internal TypeOrder(List<Type> order)
        {
            _order = order;
        }

        public TypeOrder ThenBy<T>()
        {
            _order.Remove(typeof(T));
            _order.Add(typeof(T));
            return this;
        }
    }

    public class MemberOrder<T>
    {
        private readonly List<string> _order;

        internal MemberOrder(List<string> order)
        {
            _order = order;
        }

        public MemberOrder<T> ThenBy(Expression<Func<T, object>> member)
        {
            var path = MemberPath.Of(member);
            _order.Remove(path);
            _order.Add(path);
            return this;
        }
    }
}

// Stand-in for the platform: data filters and the choices they offer.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using CALRIBEX.LANVARO.Model.Attribute;

namespace CALRIBEX.LANVARO.Model.DataFilter
{
    public interface IEntityDataFilter
    {
        IQueryable Apply(ContentPointer pointer, IQueryable baseQuery);
    }

    /// <summary>
    /// Narrows a query of T for the entity the pointer names.
    /// </summary>
    public abstract class EntityDataFilter<T> : IEntityDataFilter
    {
        protected abstract IQueryable<T> ApplyInternal(ContentPointer pointer, IQueryable<T> baseQuery);

        public IQueryable<T> Apply(ContentPointer pointer, IQueryable<T> baseQuery)
        {
            return ApplyInternal(pointer, baseQuery);
        }

        IQueryable IEntityDataFilter.Apply(ContentPointer pointer, IQueryable baseQuery)
        {
            return Apply(pointer, (IQueryable<T>)baseQuery);
        }
    }

    /// <summary>
    /// The platform's part: the choices offered for a member or a method parameter that carries
    /// [Filter(typeof(F))], for a given entity: F applied to the store's query of the member's type.
    /// </summary>
    public static class Choices
    {
        public static IList For(Entity entity, Type type, string member)
        {
            var property = type.GetProperty(member);
            return For(entity, property.PropertyType, property.GetCustomAttribute<FilterAttribute>());
        }

        public static IList For(Entity entity, Type type, string method, string parameter)
        {
            var info = type.GetMethods().First(i => i.Name == method && i.GetParameters().Any(p => p.Name == parameter))
                .GetParameters().First(p => p.Name == parameter);
            return For(entity, info.ParameterType, info.GetCustomAttribute<FilterAttribute>());
        }

        private static IList For(Entity entity, Type choiceType, FilterAttribute filter)
        {
            var elementType = choiceType.IsGenericType ? choiceType.GetGenericArguments()[0] : choiceType;
            var query = EntityStore.Query(elementType);
            if (filter != null)
            {
                query = ((IEntityDataFilter)Activator.CreateInstance(filter.Filter)).Apply(new ContentPointer(entity), query);
            }
            var list = (IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(elementType));
            foreach (var item in query)
                list.Add(item);
            return list;
        }
    }
}

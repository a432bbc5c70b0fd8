// Stand-ins for the maker's small shared libraries (not to be had): Sellerix.Extensions (reflection
// helpers the storage code calls); Sellerix.Paginator, Sellerix.StringExtensions and
// Sellerix.AreasConfiguration.Extensions are only named by the views' using lines, so each holds
// one empty type for its namespace to exist.
using System.Collections.Concurrent;
using System.Reflection;

namespace Sellerix.Extensions
{
    public class CachedProperty<T> where T : Attribute
    {
        public CachedProperty(PropertyInfo propertyInfo, T attributeT)
        {
            PropertyInfo = propertyInfo;
            AttributeT = attributeT;
        }

        public PropertyInfo PropertyInfo { get; }
        public T AttributeT { get; }
    }

    public static class TypeExtensions
    {
        private static readonly ConcurrentDictionary<(Type, Type), object> Cache = new();

        /// <summary>
        /// The public instance properties carrying attribute T, found once per type; order arranges them.
        /// </summary>
        public static CachedProperty<T>[] GetCachedProperties<T>(this Type type,
            Func<List<CachedProperty<T>>, List<CachedProperty<T>>> order = null) where T : Attribute
        {
            var properties = (List<CachedProperty<T>>)Cache.GetOrAdd((type, typeof(T)), _ => type
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Select(p => new CachedProperty<T>(p, p.GetCustomAttribute<T>()))
                .Where(p => p.AttributeT != null).ToList());
            return (order == null ? properties : order(properties.ToList())).ToArray();
        }
    }
}

namespace Sellerix.Paginator
{
    public static class PaginatorNamespace;
}

namespace Sellerix.StringExtensions
{
    public static class StringExtensionsNamespace;
}

namespace Sellerix.AreasConfiguration.Extensions
{
    public static class AreasConfigurationNamespace;
}

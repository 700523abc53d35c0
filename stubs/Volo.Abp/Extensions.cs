// Stand-in for the small extension methods ABP places in the BCL's namespaces (AbpStringExtensions,
// AbpCollectionExtensions, AbpEnumerableExtensions, AbpDictionaryExtensions).
namespace System
{
    public static class AbpStringExtensions
    {
        public static bool IsNullOrEmpty(this string? str) => string.IsNullOrEmpty(str);

        public static bool IsNullOrWhiteSpace(this string? str) => string.IsNullOrWhiteSpace(str);
    }
}

namespace System.Collections.Generic
{
    public static class AbpCollectionExtensions
    {
        public static bool IsNullOrEmpty<T>(this ICollection<T>? source) => source == null || source.Count <= 0;

        public static IEnumerable<T> WhereIf<T>(this IEnumerable<T> source, bool condition, Func<T, bool> predicate)
            => condition ? source.Where(predicate) : source;

        public static TValue? GetOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key) where TKey : notnull
            => dictionary.TryGetValue(key, out var value) ? value : default;

        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TKey, TValue> factory)
        {
            if (!dictionary.TryGetValue(key, out var value))
            {
                dictionary[key] = value = factory(key);
            }
            return value;
        }

        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> factory)
            => dictionary.GetOrAdd(key, _ => factory());
    }
}

namespace Microsoft.Extensions.Logging
{
    public static class AbpLoggerExtensions
    {
        public static void LogException(this ILogger logger, Exception ex, LogLevel? level = null)
        {
            // Logs only the message, at Error unless a level is given; ABP also logs the details,
            // code and data of the exception and takes the level from it.
            logger.Log(level ?? LogLevel.Error, ex, "{Message}", ex.Message);
        }
    }
}

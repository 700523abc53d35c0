// Stand-in for ABP's Volo.Abp.Caching: a typed distributed cache over Microsoft's IDistributedCache
// (MemoryDistributedCache here), items stored as JSON under the item type's name and the key.
using System.Text.Json;
using Microsoft.Extensions.Caching.Distributed;

namespace Volo.Abp.Caching
{
    public interface IDistributedCache<TCacheItem> where TCacheItem : class
    {
        Task<TCacheItem?> GetAsync(string key, bool? hideErrors = null, bool considerUow = false,
            CancellationToken token = default);

        Task SetAsync(string key, TCacheItem value, DistributedCacheEntryOptions? options = null,
            bool? hideErrors = null, bool considerUow = false, CancellationToken token = default);
    }

    public class DistributedCache<TCacheItem>(IDistributedCache cache) : IDistributedCache<TCacheItem> where TCacheItem : class
    {
        private static string Key(string key) => $"{typeof(TCacheItem).FullName}:{key}";

        /// <summary>
        /// hideErrors and considerUow are ignored here, so cache errors reach the caller, unlike
        /// ABP, which hides them by default.
        /// </summary>
        public async Task<TCacheItem?> GetAsync(string key, bool? hideErrors = null, bool considerUow = false,
            CancellationToken token = default)
        {
            var bytes = await cache.GetAsync(Key(key), token);
            return bytes == null ? null : JsonSerializer.Deserialize<TCacheItem>(bytes);
        }

        public Task SetAsync(string key, TCacheItem value, DistributedCacheEntryOptions? options = null,
            bool? hideErrors = null, bool considerUow = false, CancellationToken token = default)
        {
            return cache.SetAsync(Key(key), JsonSerializer.SerializeToUtf8Bytes(value), options ?? new DistributedCacheEntryOptions(), token);
        }
    }
}

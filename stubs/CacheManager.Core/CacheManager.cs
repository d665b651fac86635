// Stand-in for CacheManager.Core (CacheManager.Core.dll), which is not served. Written from its caller in
// R3Avalanche (Types/UserDetailsLookupCache.cs): a cache built by CacheFactory with a dictionary handle,
// holding values by key in memory.
using System;
using System.Collections.Concurrent;

namespace CacheManager.Core
{
    public interface ICacheManager<TCacheValue>
    {
        bool Add(string key, TCacheValue value);
        TCacheValue GetOrAdd(string key, Func<string, TCacheValue> valueFactory);
        bool Remove(string key);
        void Clear();
    }

    /// <summary>
    /// The settings of a cache under construction; only the in-memory dictionary handle exists here.
    /// </summary>
    public class ConfigurationBuilderCachePart
    {
        internal bool HasDictionaryHandle { get; private set; }

        public ConfigurationBuilderCachePart WithDictionaryHandle()
        {
            HasDictionaryHandle = true;
            return this;
        }
    }

    public static class CacheFactory
    {
        public static ICacheManager<TCacheValue> Build<TCacheValue>(Action<ConfigurationBuilderCachePart> settings)
        {
            var part = new ConfigurationBuilderCachePart();
            settings(part);
            if (!part.HasDictionaryHandle)
                throw new InvalidOperationException("A cache needs a handle.");
            return new DictionaryCacheManager<TCacheValue>();
        }

        private class DictionaryCacheManager<TCacheValue> : ICacheManager<TCacheValue>
        {
            private readonly ConcurrentDictionary<string, TCacheValue> values = new ConcurrentDictionary<string, TCacheValue>();

            /// <summary>
            /// False when the key is already cached; the cached value stays.
            /// </summary>
            public bool Add(string key, TCacheValue value)
            {
                return values.TryAdd(key, value);
            }

            public TCacheValue GetOrAdd(string key, Func<string, TCacheValue> valueFactory)
            {
                return values.GetOrAdd(key, valueFactory);
            }

            public bool Remove(string key)
            {
                TCacheValue removed;
                return values.TryRemove(key, out removed);
            }

            public void Clear()
            {
                values.Clear();
            }
        }
    }
}

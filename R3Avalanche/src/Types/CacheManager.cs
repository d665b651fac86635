/*
 * Keeps one value per name, each held in an AsyncVariable built from the caller's factory. Entries
 * are added, looked up and removed under a single lock. Reading Value happens outside that lock,
 * so it does not hold up calls for other names.
 */
using System;
using System.Collections.Generic;

namespace R3.Avalanche.Types
{
    public class CacheManager<T>
    {
        private object syncLock = new object();
        private Dictionary<string, AsyncVariable<T>> cachedObjects = new Dictionary<string, AsyncVariable<T>>();

        public CacheManager()
        {
        }

        public T GetObject(string cacheName, Func<T> firstTimeObjectCreation)
        {
            AsyncVariable<T> asyncVar;

            lock (syncLock)
            {
                // A repeated name reuses the existing entry, and the factory passed with it is
                // ignored.
                if (!cachedObjects.ContainsKey(cacheName))
                {
                    cachedObjects[cacheName] = new AsyncVariable<T>(firstTimeObjectCreation);
                }
                asyncVar = cachedObjects[cacheName];
            }

            try
            {
                return asyncVar.Value;
            }
            catch (Exception e)
            {
                // A failed read drops the entry, so the next call for this name starts over with
                // the factory it is given.
                ClearObject(cacheName);
                throw e;
            }
        }

        public void ClearObject(string cacheName)
        {
            lock (syncLock)
            {
                // Removing a name that is not present does nothing.
                cachedObjects.Remove(cacheName);
            }
        }

        public void ClearObjects()
        {
            lock (syncLock)
            {
                cachedObjects.Clear();
            }
        }

        public bool IsExists(string cacheName)
        {
            lock (syncLock)
            {
                return cachedObjects.ContainsKey(cacheName);
            }
        }

    }
}

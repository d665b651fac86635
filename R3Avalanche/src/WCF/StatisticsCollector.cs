/*
 * Keeps a static map from each key to the values added under it, all guarded by one lock so any
 * thread can add, read and reset. AddStatistic appends, GetStatistic copies and ResetStatistic
 * forgets a key.
 */
using System.Collections.Generic;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Process-wide statistics of the network plumbing: the values recorded under each key, in order.
    /// </summary>
    public static class StatisticsCollector
    {
        private static readonly Dictionary<string, List<object>> statistics = new Dictionary<string, List<object>>();

        public static void AddStatistic(string key, object value)
        {
            lock (statistics)
            {
                List<object> values;
                if (!statistics.TryGetValue(key, out values))
                {
                    // The first value under a key creates its list. Adding 3 and then 5 under one
                    // key makes GetStatistic return [3, 5].
                    values = new List<object>();
                    statistics[key] = values;
                }
                values.Add(value);
            }
        }

        public static void ResetStatistic(string key)
        {
            lock (statistics)
            {
                // Removing an absent key does nothing. Afterwards the key reads as empty until
                // something is added again.
                statistics.Remove(key);
            }
        }

        public static object[] GetStatistic(string key)
        {
            lock (statistics)
            {
                List<object> values;
                // The copy is made inside the lock, so later adds never change the array a caller
                // holds. An unknown key gives an empty array, not null.
                return statistics.TryGetValue(key, out values) ? values.ToArray() : new object[0];
            }
        }
    }
}

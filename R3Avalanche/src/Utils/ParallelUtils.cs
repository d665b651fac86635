using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace R3.Avalanche.Utils
{
    /// <summary>
    /// Runs an action on every item in parallel: ForEach waits for all of them, ForEachAsync hands back
    /// the task that completes when all have run.
    /// </summary>
    public static class ParallelUtils
    {
        public static void ForEach<T>(IEnumerable<T> items, Action<T> action)
        {
            Parallel.ForEach(items.ToList(), action);
        }

        public static Task ForEachAsync<T>(IEnumerable<T> items, Action<T> action)
        {
            return Task.WhenAll(items.Select(item => Task.Run(() => action(item))).ToList());
        }
    }
}

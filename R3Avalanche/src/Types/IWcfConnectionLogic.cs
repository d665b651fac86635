using System.Collections.Generic;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    public interface IWcfConnectionLogic
    {
        /// <summary>
        /// True to do a retry, false to skip this part and rethrow exception
        /// </summary>
        /// <typeparam name="TException"></typeparam>
        /// <param name="exception"></param>
        /// <returns></returns>
        bool ShouldRetryOnException<TException>(TException exception);
        /// <summary>
        /// Keyed by method name.
        /// </summary>
        Dictionary<string, int> RetryDisabledMethodNames { get; }
    }
}

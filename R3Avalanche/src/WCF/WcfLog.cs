using System;

namespace R3.Avalanche.Utils
{
    /// <summary>
    /// The log of the WCF plumbing (proxies, connectors, hosters), written through Devel.
    /// </summary>
    public static class WcfLog
    {
        public static void LogInfo(string formatText, params object[] args)
        {
            Devel.LogInfo(formatText, args);
        }

        public static void LogWarning(Exception ex, string formatText, params object[] args)
        {
            Devel.LogWarning(ex, formatText, args);
        }

        public static void LogError(Exception ex, string formatText, params object[] args)
        {
            Devel.LogError(ex, formatText, args);
        }
    }
}

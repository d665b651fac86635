using System;
using System.Diagnostics;

namespace R3.Avalanche.Whiteboard
{
    public static class InstanceHelper
    {
        /// <summary>
        /// Number of running processes that share this process's name
        /// </summary>
        public static Int32 InstanceNumber;

        /// <summary>
        /// Runs once, on first use of the type, so the count does not change afterwards.
        /// </summary>
        static InstanceHelper()
        {
            // The count includes this process, so the first running copy gets 1.
            InstanceNumber = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length;
        }
    }
}

/*
 * Samples machine and process load on background tasks and serves smoothed values per key. The
 * constructor starts a DaemonManager with three tasks. Two of them run every second and feed
 * three-point moving averages for network traffic and CPU time. The third runs every ten seconds
 * and copies a snapshot for every SystemPerformanceKeys value into the values dictionary.
 * GetMeasurement reads that dictionary under the sync lock, and Dispose stops the tasks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Management;
using System.Reflection;
using System.Text;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using System.Net.NetworkInformation;
using System.Linq;

namespace R3.Avalanche.Cloud
{
    public class SystemPerformance : IDisposable
    {
        /// <summary>
        /// Written by refreshMetric and read by GetMeasurement, always under sync; an entry is
        /// created the first time its key is refreshed.
        /// </summary>
        private readonly Dictionary<SystemPerformanceKeys, SystemPerformanceMetric> values;
        private static readonly TimeSpan REFRESH_METRIC_INTERVAL = TimeSpan.FromSeconds(10);

        private static readonly PerformanceCounter MEMORY_AVAILABLE_BYTES =
            new PerformanceCounter("Memory", "Available Bytes", "");

        private static readonly PerformanceCounter CPU_USAGE =
            new PerformanceCounter("Processor", "% Processor Time", "_Total");

        private static readonly TimeSpan SNAPSHOT_INTERVAL = TimeSpan.FromSeconds(10);

        /// <summary>
        /// With both intervals at ten seconds this is Ceiling(10000 / 10000) = 1, so each per-key
        /// metric keeps only the latest snapshot.
        /// </summary>
        private static readonly int MAX_DATA_POINT =
            (int)Math.Ceiling(SNAPSHOT_INTERVAL.TotalMilliseconds / REFRESH_METRIC_INTERVAL.TotalMilliseconds);

        private readonly Object sync = new Object();

        private DaemonManager daemonManager;

        private SystemPerformanceMetric networkInMetric;
        private SystemPerformanceMetric networkOutMetric;
        private SystemPerformanceMetric cpuUsageTimeMetric;

        private Dictionary<string, NetworkInterfaceData> networkData =
            new Dictionary<string, NetworkInterfaceData>();

        private DateTime? lastCPUUpdateTimestamp = null;
        private TimeSpan lastCPUUpdateValue;

        public SystemPerformance()
        {
            // Each of these averages holds the last three one-second samples and is seeded with 0.
            // For example, one later sample of 30 gives (0 + 30) / 2 = 15.
            networkInMetric = new SystemPerformanceMetric(0, 3);
            networkOutMetric = new SystemPerformanceMetric(0, 3);
            cpuUsageTimeMetric = new SystemPerformanceMetric(0, 3);

            values = new Dictionary<SystemPerformanceKeys, SystemPerformanceMetric>();

            daemonManager = new DaemonManager("SystemPeformance");
            daemonManager.AddTask("refreshCPUUsageTime", refreshCPUUsage, TimeSpan.FromSeconds(1));
            daemonManager.AddTask("refreshNetworkUsage", refreshNetworkUsage, TimeSpan.FromSeconds(1));
            daemonManager.AddTask("refreshMetric", refreshMetric, REFRESH_METRIC_INTERVAL);
            daemonManager.Start();
        }  

        private void refreshCPUUsage()
        {
            // Only user-mode processor time of the current process is counted, summed over its
            // threads.
            var cpuUsage = Process.GetCurrentProcess().UserProcessorTime;
            // The first call has nothing to compare against, so it only records the baseline.
            if (lastCPUUpdateTimestamp.HasValue)
            {
                var diffTimestamp = DateTime.UtcNow - lastCPUUpdateTimestamp.Value;
                var diffValue = cpuUsage - lastCPUUpdateValue;

                // Milliseconds of CPU per second of wall time. For example, 250 ms used over 0.5 s
                // gives 500. Because thread time is summed across cores, this can exceed 1000.
                cpuUsageTimeMetric.AddDataPoint(diffValue.TotalMilliseconds / diffTimestamp.TotalSeconds);
            }
            lastCPUUpdateTimestamp = DateTime.UtcNow;
            lastCPUUpdateValue = cpuUsage;
        }

        private void refreshNetworkUsage()
        {
            double totalReceived = 0;
            double totalSent = 0;

            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                try
                {
                    // Statistics are read before the loopback test, so an interface whose
                    // statistics throw is skipped by the empty catch whatever its type.
                    IPv4InterfaceStatistics interfaceStats = nic.GetIPv4Statistics();

                    if (nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    {
                        // The baseline for each interface is kept by its Id across calls, so a
                        // rate can only be computed from the second sighting of that interface
                        // onward.
                        if (!networkData.ContainsKey(nic.Id))
                        {
                            networkData[nic.Id] = new NetworkInterfaceData();
                        }

                        var data = networkData[nic.Id];

                        if (data.LastUpdated.HasValue)
                        {
                            // Bytes per second since the previous sample of this interface. For
                            // example, 2048 bytes received over 1 s adds 2048.
                            var duration = (DateTime.UtcNow - data.LastUpdated.Value).TotalSeconds;

                            long recievedDataInByte = interfaceStats.BytesReceived - data.LastByteReceived;
                            long sentDataInByte = interfaceStats.BytesSent - data.LastByteSent;

                            totalReceived += recievedDataInByte / duration;
                            totalSent += sentDataInByte / duration;
                        }

                        data.LastByteReceived = interfaceStats.BytesReceived;
                        data.LastByteSent = interfaceStats.BytesSent;
                        data.LastUpdated = DateTime.UtcNow;
                    }
                }
                catch (Exception)
                {
                }
            }

            // The per-interface rates are summed and converted to KiB per second. A pass in which
            // no interface had a baseline adds a 0 point.
            networkInMetric.AddDataPoint(totalReceived / 1024);
            networkOutMetric.AddDataPoint(totalSent / 1024);
        }

        /// <summary>
        /// Builds the entry assembly name, or the domain name if that is empty. Parentheses become
        /// brackets, '#', '/' and '\' become '_', and the process id is appended. For example,
        /// "App(1)" in process 42 becomes "App[1][42]".
        /// </summary>
        private static string getInstanceName()
        {
            var name = getAssemblyName();

            if (name == null || name.Length == 0)
            {
                name = AppDomain.CurrentDomain.FriendlyName;
            }

            var instanceNameBuilder = new StringBuilder(name);

            for (var i = 0; i < instanceNameBuilder.Length; i++)
            {
                switch (instanceNameBuilder[i])
                {
                    case '(':
                        instanceNameBuilder[i] = '[';
                        break;
                    case ')':
                        instanceNameBuilder[i] = ']';
                        break;
                    case '#':
                    case '/':
                    case '\\':
                        instanceNameBuilder[i] = '_';
                        break;
                }
            }

            return string.Format(CultureInfo.CurrentCulture, "{0}[{1}]",
                instanceNameBuilder.ToString(), Process.GetCurrentProcess().Id);
        }

        /// <summary>
        /// Returns null when there is no entry assembly or it has no name.
        /// </summary>
        private static string getAssemblyName()
        {
            string result = null;
            var assembly = Assembly.GetEntryAssembly();
            if (assembly != null)
            {
                var assemblyName = assembly.GetName();
                if (assemblyName != null)
                {
                    result = assemblyName.Name;
                }
            }
            return result;
        }


        public void Dispose()
        {
            // Setting the field to null makes a second Dispose call do nothing.
            if (daemonManager != null)
            {
                daemonManager.Stop();
                daemonManager.Dispose();
                daemonManager = null;
            }
        }

        private void refreshMetric()
        {
            // A key with no case in getMeasurementSnapshot throws ArgumentOutOfRangeException.
            // That ends the current pass, so keys after it are not refreshed.
            foreach (SystemPerformanceKeys key in Enum.GetValues(typeof(SystemPerformanceKeys)))
            {
                // The snapshot is read outside the lock, so slow counter or WMI reads do not block
                // GetMeasurement.
                double snapshot = getMeasurementSnapshot(key);

                lock (sync)
                {
                    if (values.ContainsKey(key))
                    {
                        values[key].AddDataPoint(snapshot);
                    }
                    else
                    {
                        values[key] = new SystemPerformanceMetric(snapshot, MAX_DATA_POINT);
                    }
                }
            }
        }

        public double GetMeasurement(SystemPerformanceKeys performanceKeys)
        {
            lock (sync)
            {
                SystemPerformanceMetric metric;
                if (values.TryGetValue(performanceKeys, out metric))
                {
                    return metric.Value;
                }
            }
            // Returns 0 when the key has no entry yet, for example before the first ten-second
            // refresh.
            return 0;
        }


        private double getMeasurementSnapshot(SystemPerformanceKeys performanceKeys)
        {
            switch (performanceKeys)
            {
                case SystemPerformanceKeys.FreeMemoryInBytes:
                    // These counters are static and shared by every instance. Rate counters such
                    // as processor time return 0 on their first NextValue call.
                    return MEMORY_AVAILABLE_BYTES.NextValue();

                case SystemPerformanceKeys.CPULoadInPercent:
                    return CPU_USAGE.NextValue();

                case SystemPerformanceKeys.MaxMemoryInBytes:
                    // Reads total physical memory from the Win32_ComputerSystem WMI class.
                    return Utilities.GetSystemPropertyName<ulong>("Win32_ComputerSystem", "TotalPhysicalMemory");

                case SystemPerformanceKeys.NetworkInUsed:
                    // These three cases return values that are already averaged over the last
                    // three one-second samples.
                    return networkInMetric.Value;

                case SystemPerformanceKeys.NetworkOutUsed:
                    return networkOutMetric.Value;

                case SystemPerformanceKeys.CPUCycle:
                    return cpuUsageTimeMetric.Value;

                default:
                    throw new ArgumentOutOfRangeException("performanceKeys");
            }
        }

        /// <summary>
        /// Last cumulative byte counts and sample time for one network interface.
        /// </summary>
        private class NetworkInterfaceData
        {
            public long LastByteReceived;
            public long LastByteSent;
            public DateTime? LastUpdated;
        }

        /// <summary>
        /// Running mean over at most maxDataPoint recent points. It keeps a sum so that each update
        /// costs no more than one add and one subtract per point dropped.
        /// </summary>
        private class SystemPerformanceMetric
        {
            private double totalSum;
            private int maxDataPoint;
            private object sync = new object();
            private Queue<double> queue = new Queue<double>();

            public SystemPerformanceMetric(double initialValue, int maxDataPoint)
            {
                // A window size below 1 is raised to 1, and the initial value counts as the first
                // point.
                this.maxDataPoint = Math.Max(maxDataPoint, 1);
                AddDataPoint(initialValue);
            }

            

            public double Value { get; private set; }

            public void AddDataPoint(double dataPoint)
            {
                lock (sync)
                {
                    totalSum += dataPoint;
                    queue.Enqueue(dataPoint);
                    // The oldest points are dropped until the window fits. For example, with a
                    // window of 3 holding 0, 6, 9, adding 12 gives a sum of 27 - 0 = 27 over 3
                    // points, so the value is 9.
                    while (queue.Count > maxDataPoint)
                    {
                        if (queue.Count <= 1) break; //must keep at least 1 value
                        double top = queue.Dequeue();
                        totalSum -= top;
                    }
                    if (queue.Count >= 1)
                    {
                        Value = totalSum/queue.Count;
                    }
                }
            }
        }
    }
}

using System.ServiceProcess;
using System.Threading;
using R3.Avalanche.Types;

namespace R3.Avalanche.Utils
{
    public static class WindowsServiceUtils
    {
        //To get .NET's InstallUtil to work, you need to create installers for the service
        //see http://msdn.microsoft.com/en-us/library/sd8zc8ha.aspx
        private const string INSTALLUTIL_PATH = @"C:\WINDOWS\Microsoft.NET\Framework\v4.0.30319\InstallUtil.exe";

        /// <summary>
        /// Installs a service from an executable file. The file must be a .NET executable,
        /// since it will be passed to .NET's InstallUtil.exe.
        /// </summary>
        /// <param name="serviceName">They name of the service after it is installed. This should match the
        /// ServiceBase.ServiceName setting in the service's code.</param>
        /// <param name="serviceBinaryPath">The path of the service's executable file (usually .exe).</param>
        public static void InstallService(string serviceName, string serviceBinaryPath)
        {
            // Installs only if no service with this name exists yet, so repeat calls do nothing.
            if (null == GetServiceController(serviceName))
                Utilities.ExecuteShellCommand(INSTALLUTIL_PATH, string.Format("/i \"{0}\"", serviceBinaryPath));
        }

        /// <summary>
        /// Uninstalls a service from an executable file. The file must be a .NET executable,
        /// since it will be passed to .NET's InstallUtil.exe.
        /// </summary>
        /// <param name="serviceName">They name of the service, as currently installed.</param>
        /// <param name="serviceBinaryPath">The path of the service's executable file (usually .exe)</param>
        public static void UninstallService(string serviceName, string serviceBinaryPath)
        {
            // Uninstalls only if a service with this name is present; otherwise nothing runs.
            if (null != GetServiceController(serviceName))
                Utilities.ExecuteShellCommand(INSTALLUTIL_PATH, string.Format("/u \"{0}\"", serviceBinaryPath));
        }

        /// <summary>
        /// Runs a service. If the service is already running, nothing happens.
        /// </summary>
        /// <param name="serviceName">The name of the service, as installed.</param>
        public static void RunService(string serviceName)
        {
            var controller = GetServiceController(serviceName);
            if (null == controller)
                throw new System.ArgumentException(string.Format("Can't find service with name {0}", serviceName));

            // Only a stopped service is started. Any other state, including Paused or
            // StartPending, returns at once.
            if (controller.Status == ServiceControllerStatus.Stopped)
            {
                var originalState = controller.Status;
                controller.Start();
                // First waits for the status to leave Stopped. Without this, the wait below could
                // still see the cached Stopped state, which it does not allow, and would throw.
                waitUntilStatusIsNot(controller, originalState);
                waitForStatus(controller, ServiceControllerStatus.Running, ServiceControllerStatus.StartPending);
            }
        }

        /// <summary>
        /// Stops a service. If the service is already stopped, nothing happens.
        /// </summary>
        /// <param name="serviceName">The name of the service, as installed.</param>
        public static void StopService(string serviceName)
        {
            var controller = GetServiceController(serviceName);
            if (null == controller)
                throw new System.ArgumentException(string.Format("Can't find service with name {0}", serviceName));

            var originalState = controller.Status;
            // Stop is issued from any state other than Stopped, e.g. Running, Paused or
            // StartPending.
            if(originalState != ServiceControllerStatus.Stopped)
            {
                controller.Stop();
                // Waits until the original state is left, so the next wait does not reject it as
                // not allowed.
                waitUntilStatusIsNot(controller, originalState);
                waitForStatus(controller, ServiceControllerStatus.Stopped, ServiceControllerStatus.StopPending);
            }
        }
        
        /// <summary>
        /// Indicates whether a service exists or not. See <see cref="InstallService"/>.
        /// </summary>
        public static bool IsServiceInstalled(string serviceName)
        {
            return null != GetServiceController(serviceName);
        }

        public static ServiceController GetServiceController(string serviceName)
        {
            ServiceController serviceController = null;
            // Scans every installed service. Names are compared case-sensitively, and if several
            // match, the last one wins.
            foreach (var candidateController in ServiceController.GetServices())
            {
                if (candidateController.ServiceName == serviceName)
                    serviceController = candidateController;
            }
            return serviceController;
        }

      

        /// <summary>
        /// Polls every 100 ms with no timeout, so a service that never leaves this state blocks the
        /// caller.
        /// </summary>
        static void waitUntilStatusIsNot(ServiceController controller, ServiceControllerStatus targetStatus)
        {
            while (controller.Status == targetStatus)
            {
                // ServiceController caches Status, so Refresh is needed to see changes.
                controller.Refresh();
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Polls until finalStatus is reached and throws as soon as any state outside finalStatus
        /// and the allowed ones is seen. There is no timeout.
        /// </summary>
        static void waitForStatus(ServiceController controller,
            ServiceControllerStatus finalStatus, params ServiceControllerStatus[] allowableStatusParams)
        {
            var allowableStatuses = new Set<ServiceControllerStatus>(allowableStatusParams);
            allowableStatuses.Include(finalStatus);
            do
            {
                controller.Refresh();
                if (false == allowableStatuses.Contains(controller.Status))
                {
                    throw new System.Exception("Failed to perform service action.");
                }
                Thread.Sleep(100);
            } while (controller.Status != finalStatus);
        }
    }
}

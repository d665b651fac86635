using System.Collections.Generic;
using R3.Avalanche.Core;
using R3.Avalanche.Types;
using R3.Avalanche.Plugin;

namespace R3.Avalanche.Apps
{
    /// <summary>
    /// The task that holds plugin windows which belong to no app task. It has no main window,
    /// and AppClient skips its start/stop interaction logging and main-window checks.
    /// </summary>
    public class WindowHolderTask : AppClient
    {
        public WindowHolderTask()
        {
            AppClientBehaviour = new WindowHolderBehaviour();
        }

        private class WindowHolderBehaviour : IAppClientBehaviour
        {
            public void Initialise(IWindowedAppClientCapabilities windowedAppClientCapabilities) { }
            public IAppWindow MainWindow { get { return null; } }
            public void Start() { }
            public void Stop() { }
            public void Pause() { }
            public void Resume() { }
            public void HandleAppStateChanged(AppStateChange change) { }
            public void ExecutePluginCommand(AppCommand command) { }
            public void HandleIncomingEmail(EmailDetails details, ref bool handled) { }
            public void HandleIncomingTextMessage(TextMessageDetails details, ref bool handled) { }
            public void HandlePhoneStateChanged(CallDetails details, PhoneState phoneState) { }
        }
    }
}

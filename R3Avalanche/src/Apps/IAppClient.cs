/*
 * Declares the client side of a running app. IAppClient takes its collaborators through settable
 * properties and receives incoming gifts and phone state changes. StartAppResult and the delegates
 * carry start outcomes, client events, interactions and command dispatch between components.
 */
using System;
using System.Collections;
using System.ComponentModel;
using R3.Avalanche.Plugin;
using R3.Avalanche.Types;


namespace R3.Avalanche.Apps
{
    /// <summary>
    /// Outcome of an attempt to start an app, passed to StartAppResultsHandler together with the
    /// exception argument.
    /// </summary>
    public enum StartAppResult
    {
        StartSucceeded,
        StartFailed,
        NotAvailable,
        AlreadyRunning
    }

    public interface IAppClient : IAppTask, IAppServerManagerListener, IAppClientCapabilities, IAppCommonCapabilities
    {
        ISynchronizeInvoke SyncInvoker { get; set; }

        IAppClientBehaviour AppClientBehaviour { get; set; }

        AppDetails AppDetails { get; }

        ISimulationCapabilities SimulationCapabilities { get; set; }

        IAppServerManagerWCF ServerManager { get; set; }

        IAppWindowManager WindowManager { get; set; }

        ISimulatedOsStateLookup SimulatedOS { get; set; }

        IClientModel ClientModel { get; set; }

        IClientSideSimulationModel SimulationModel { get; set; }

        IAppClientSystem AppClientSystem { get; set; }

        /// <summary>
        /// The flag is passed by ref, so the value the caller supplies can be read and replaced,
        /// and the caller sees any change once the call returns.
        /// </summary>
        void HandleIncomingGift(IGiftData gift, ref bool is_plugin_handled);

        void HandlePhoneStateChanged(CallDetails details, PhoneState state);
    }

    #region Delegates

    public delegate void StartAppResultsHandler(string appName, StartAppResult appStartResult, Exception exceptionOnStarting);

    public delegate void AppClientEventHandler(IAppClient client);

    public delegate void AppInteractionHandler(IAppInteraction interaction);

    /// <summary>
    /// The executor gets a results holder to fill instead of returning a value, so a caller keeps
    /// its own holder for the results.
    /// </summary>
    public delegate void AppCommandExecutor(AppCommand command, AppCommandResultsHolder results);

    public delegate void AppCommandSenderMethod(string command, IDictionary parameters);

    #endregion

}

using System.ServiceModel;
using R3.Avalanche.Core;
using R3.Avalanche.Plugin;
using R3.Avalanche.Plugin.Plugin;
using R3.Avalanche.SimVars;
using R3.Avalanche.Types;

namespace R3.Avalanche.Apps
{
    #region Service Contracts
    /// <summary>
    /// Callback side of the duplex contract. HandleAppStateChanged is one-way, so the server
    /// neither waits for the client nor sees exceptions thrown in it.
    /// </summary>
    [ServiceContract]
    public interface IAppServerManagerListener : IReconnectibleClient
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="change"></param>
        [OperationContract(IsOneWay = true)]
        void HandleAppStateChanged(AppStateChange change);

    }

    /// <summary>
    /// Duplex contract. Clients must open it with an IAppServerManagerListener callback instance
    /// and a binding that supports duplex, such as net.tcp.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IAppServerManagerListener))]
    public interface IAppServerManagerWCF : IReconnectibleService
    {
        /// <summary>
        /// Request/reply, unlike the callback. The caller blocks until the byte array arrives, and
        /// service faults surface at the caller.
        /// </summary>
        [OperationContract]
        byte[] ProcessAppCommand(AppCommand command);
    }
    #endregion

    #region App Task Types
    /// <summary>
    /// TryToStartApp and StartApp return nothing. Subscribe to OnStartAppResultAvailable before
    /// calling them to learn the outcome.
    /// </summary>
    public interface IAppTaskStarter
    {
        event StartAppResultsHandler OnStartAppResultAvailable;

        /// <param name="proximity"></param>
        void HandleShuttingDownWarning(ExerciseEndingProximity proximity);

        /// <param name="appName"></param>
        /// <param name="preferredMenuName"></param>
        void TryToStartApp(string appName, string preferredMenuName);


        /// <param name="details"></param>
        void StartApp(AppDetails details);

        /// <param name="startupType"></param>
        /// <param name="details"></param>
        void StartApp(AppStartUpType startupType, string details);
    }

    public interface IAppClientBehaviourFactory
    {
        AppDetails[] AppDetailsList { get; }

        /// <param name="name"></param>
        /// <returns></returns>
        IAppClientBehaviour CreateAppClientBehaviour(string name);
    }

    /// <summary>
    /// Because it is an IAppServerManagerListener itself, the client system can serve as the
    /// callback instance for the server manager channel.
    /// </summary>
    public interface IAppClientSystem : IAppServerManagerListener
    {

        #region Life Cycles

        void StartSystem();

        void StopSystem();
        #endregion

        #region Properties

        IAppServerManagerWCF ServerManager { get; set; }

        ISimulationCapabilities SimulationCapabilities { get; set; }

        IClientModel ClientModel { get; set; }

        IClientSideSimulationModel SimulationModel { get; set; }
        #endregion

        IAppTaskStarter TaskStarter { get; }

        IAppTaskManager TaskManager { get; }
        IAppWindowManager WindowManager { get; }
        IPluginGroup PluginGroup { get; set; }
        bool IsShuttingDown { get; }
        ISimulatedOsStateLookup SimulatedOS { get; set; }

        void ExecutePluginCommand(PluginCommandEffect effect);

        void HandleIncomingGift(IGiftData gift, ref bool isPluginHandled);

        void HandlePhoneStateChanged(CallDetails details, PhoneState state);

        /// <summary>
        /// Takes a Windows Forms control, so call this on the UI thread that created
        /// parentBrowserWindow.
        /// </summary>
        IBrowserCapabilities OpenNewBrowserWindow(System.Windows.Forms.WebBrowser parentBrowserWindow, string startupURL);

        IInternalPluginStorage GetLocalStorageForAppDetails(AppDetails details);
    }
    #endregion

    #region App Interaction Types
    /// <summary>
    /// GuiItemChoice supplies the display text, so labels can change freely. Reordering members
    /// changes the number behind each name.
    /// </summary>
    public enum AppInteractionType
    {
        [GuiItemChoice(Description = "Unspecified")] Other,
        [GuiItemChoice(Description = "Application Started")] StartApplication,
        [GuiItemChoice(Description = "Application Stopped")] StopApplication,
    }

    public enum GiftInteractionType
    {
        [GuiItemChoice(Description = "Unspecified")] Other,
        [GuiItemChoice(Description = "Gift Opened")] GiftOpened,
    }

    public interface IAppInteraction : IUserSubmission
    {
        string AppName { get; set; }
        ActionSignificance Significance { get; }
        AppInteractionType Type { get; }
    }
    #endregion

    #region App Command
    /// <summary>
    /// Describes events within the client and server engines.
    /// </summary>
    /// <remarks>
    /// This is used so that an external plugin, that can be fired externally (e.g. from a web template or scenario), can fire in the clients
    /// and have knowledge of locally undertaken events to update the scenario value with (e.g. when an app (protocol) is run within the client).
    /// It functions by means of a convention over the desired ScenarioValue target name, everything else remains the same.
    /// For example if the field name on a web page is "StartApp" with 'value" of "Tetra", then the final scenario value will be something like
    /// "AppCommand_Application_Client_StartApp" = "Tetra".
    /// 
    /// The convention is [Application|Scenario]_[Client|Server]_[command] to give setValue = ((Application|Scenario) + '_' + (Client|Server) + '_' + command)
    /// where command is a string encapsulating another, internal command.
    /// </remarks>
    /// <remarks>Due to its nature, this isn't really something that should be modifiable via the Scenario Designer.</remarks>
    public interface IAppCommand : ISimScriptServerEffect
    {
        /// <summary>
        /// Where this message has come from
        /// </summary>
        AppCommandSource Source { get; set; }

        string Username { get; set; }

        /// <summary>
        /// What app (if any) this message is originating from
        /// </summary>
        string SourceAppName { get; set; }

        /// <summary>
        /// Final segment of the convention above, after the source and Client/Server parts.
        /// </summary>
        string Command { get; set; }

        /// <summary>
        /// Should be in the form '[parameter][=Value], [Next parameter]' e.g. "Intensity" or "x=4.765, y=45.876, z=8.484",
        /// mainly to allo an external interface to provide assistance to a user.
        /// </summary>
        string UsageHint { get; set; }

    }
    #endregion
}

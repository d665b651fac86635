/*
 * Declares the server side of apps. IAppServer is initialised with its manager and two plugin
 * storages (local and shared) and raises state change events. IAppServerManager adds setup,
 * shutdown, plugin command execution, condition checks and creation of per-subserver behaviours to
 * the WCF-facing manager. Smaller interfaces pass app client open and close events and user
 * interactions to listeners. IAppServer is also ISerializable, so implementations take part in
 * custom serialisation.
 */
using System.Runtime.Serialization;
using R3.Avalanche.Plugin;
using R3.Avalanche.Plugin.Plugin;
using R3.Avalanche.SimVars;
using R3.Avalanche.Types;

namespace R3.Avalanche.Apps
{
    /// <summary>
    /// Where an app command came from: a scenario, an application or a user.
    /// </summary>
    public enum AppCommandSource
    {
        Scenario,

        Application,

        User
    }

    public interface IAppServer : IAppServerCapabilities, IAppCommonCapabilities, ISerializable
    {
        IAppServerBehaviour AppServerBehaviour { get; }

        bool HasStateChangedSinceLastCheck { get; }

        event AppStateChangeHandler OnStateChangeFired;

        void Initialise(IAppServerManager appServerManager, IPluginStorage localStorage, IPluginStorage sharedStorage);
    }

    public interface IAppServerManager : IAppServerManagerWCF, IReconnectibleService
    {
        /// <summary>
        /// The external executor is an AppCommandExecutor delegate, which takes a command and a
        /// results holder to fill.
        /// </summary>
        void Initialize(ObjectSynchronization.SharedObjectLocalRepository localRepository, IPluginGroup plugin, AppCommandExecutor externalAppCommandExecutor);

        void Shutdown();

        InfoTreeNodeCollection AssessableStateInfo { get; }

        ISessionStateLookup SessionStateLookup { get; set; }

        bool HasStateChangedSinceLastCheck { get; }

        bool ExecutePluginCommand(PluginCommandEffect effect);

        bool EvaluatePluginEffectCondition(string[] all_target_users, string test_user, PluginConditionEffect condition);

        IAppServerBehaviour CreateAppServer(string appSubserverId);
    }

    public interface IAppClientManagerListener
    {
        void OnAppClientOpened(IAppClient client);

        void OnAppClientClosed(IAppClient client);
    }

    public interface ICoreAppWindow : IAppWindow
    {
        void AttachToClientSideDataModel();

        void DetachFromClientSideDataModel();

        IAppClient AppClient { get; set; }
    }

    public interface IAppInteractionListener
    {
        void HandleAppInteraction(IAppInteraction interaction);

    }

    /// <summary>
    /// A listener added through AddAppInteractionListener is detached again by passing the same
    /// listener to RemoveAppInteractionListener.
    /// </summary>
    public interface IAppInteractionSource
    {
        void AddAppInteractionListener(IAppInteractionListener listener);
        void RemoveAppInteractionListener(IAppInteractionListener listener);
    }
}

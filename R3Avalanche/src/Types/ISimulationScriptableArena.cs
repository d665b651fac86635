using R3.Avalanche.Apps;
using R3.Avalanche.Client;
using R3.Avalanche.Core;
using R3.Avalanche.SimVars;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// The model representation (in MVC paradigm) of a stand-alone, view-free Avalanche session.
    /// Is able to play out activities in that simulated presentation environment using the main GUI, but with no network.
    /// </summary>
    public interface ISimulationScriptableArena : ISessionStateLookup
    {
        IRoleList GetRolesInvolved();

        IRoleAssignments RoleAssignments { get; }

        ScenarioDetails ScenarioDetails { get; }

        string[] ConnectedUserLogins { get; }

        string[] ScenarioRegionNames { get; }

        ConnectedUserInfo[] ConnectedUsers { get; }

        IAppServerManager AppServerManager { get; }

        ISimArena SimArena { get; }
        
        ExerciseState ExerciseState { get; }

	    /// <summary>
	    /// Returns a bool, unlike the void ExecutePluginCommand on ISimScriptableClientArena, so
	    /// the server side can report an outcome back to the calling effect.
	    /// </summary>
	    bool ExecutePluginCommand(PluginCommandEffect effect);

        /// <summary>
        /// Takes the same user arguments as ISimCondition.IsConditionMet, so a plugin condition can
        /// pass its own arguments straight through.
        /// </summary>
        bool EvaluatePluginEffectCondition(string[] all_target_users, string test_user, PluginConditionEffect condition);

        /// <summary>
        /// Whether an inject is currently in an executing state. Overall, status progressions are, roughly:
        /// Scheduled -> Delayed -> Fired -> Active -> Ended, e.g., you can be in a state of "Delayed + Active"
        /// or "Fired, not active". "Delayed" is still counted only as "scheduled" if it is delayed from the timeline.
        /// Please use IsInjectActive() to evaluate this test just as you likely want, instead of looking for these values directly in effects.
        /// </summary>
        bool IsInjectActive(ScenarioEvent inject);
    }
}

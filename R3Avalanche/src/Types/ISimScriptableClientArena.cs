using R3.Avalanche.Apps;
using R3.Avalanche.SimVars;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// An interface used by simulation scripts to affect the world on the client.
	/// </summary>
	public interface ISimScriptableClientArena
	{
		/// <summary>
		/// Start an application, which (depending on implementation) may actually try to bring an existing running app to the front instead.
		/// </summary>
		void StartApp(string appName, string preferredMenuName);

		/// <summary>
		/// Make something "blink" once to draw attention to it.
		/// </summary>
		void DrawAttentionToFeature(string feature_name);

		/// <summary>
		/// Rumble the main application window if it is visible and active on this screen. Make rumble noises if you want as well.
		/// </summary>
		void RumbleScreen(int durationInSeconds, bool makeRumbleNoise);

        /// <summary>
        /// Provide a means for plugin components to execute commands inside themselves upon
        /// direction from a running compound simscript effect (or other means that is being not
        /// yet discovered).
        /// </summary>
	    void ExecutePluginCommand(PluginCommandEffect effect);
	}
}

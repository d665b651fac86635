namespace R3.Avalanche.Types
{
	/// <summary>
	/// Runs on the server.
	/// </summary>
	public interface ISimScriptServerEffect : ISimEffect
	{
		/// <summary>
		/// This is called when the effect is triggered.
		/// </summary>
        /// <param name="relatedTrack">The track of the timeline item that contained the effect. Null if this kind of effect doesn't care about the track.</param>
        /// <param name="relatedUsers">A list of the logins of users associated with the effect. Empty or null if this kind of effect doesn't care about the users.</param>
        /// <param name="scriptableArena">A script-sandboxed view of the arena. The perfered method of acting on the system during script execution.</param>
	    void Execute(TrackReference relatedTrack, string[] relatedUsers, ISimulationScriptableArena scriptableArena, ref string failureMessage);
	}
}

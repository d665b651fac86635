namespace R3.Avalanche.External
{
	/// <summary>
	/// A very simple interface for monitoring simulation state ... there are no assumptions about what action a simulation slug should
	/// preform when any particular state is reached.
	/// </summary>
	public interface ISessionSimpleStateListener
	{
		/// <summary>
		/// Every method takes no arguments, so a listener must keep any state it needs between
		/// calls.
		/// </summary>
		void NotifySimulationInitial();
		void NotifySimulationStartingSoon();
		void NotifySimulationRunning();
		void NotifySimulationPaused();
		void NotifySimulationResumed();
		void NotifySimulationEndingSoon();
		void NotifySimulationUploading();
		void NotifySimulationClosed();
	}
}

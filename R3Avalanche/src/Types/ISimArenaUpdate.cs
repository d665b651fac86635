using System.ServiceModel;
using R3.Avalanche.Core;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// A class which models an update-function for the SimArenaState log-sequence.
	/// Update functions can be combined together into a list and submitted for bulk processing
	/// if desired.
	/// </summary>
	public interface ISimArenaUpdate
	{
		/// <summary>
		/// Shall all the local subscribing clients be notified of the change
		/// as it occurs, or should it just be recorded for serialization at a later date
		/// (by calling the log-mandatory callback).
		/// </summary>
		SimArenaNotificationMode NotifyMode { get; }

		/// <summary>
		/// All notifications that change AppVar values MUST return true for this.
		/// Some notifications do not require reassembly, e.g., they don't change a state that lives
		/// inside the AppVar managers, and therefore can be skipped on a rejoin operation.
		/// 
		/// This one also applies to any that have no activity to replay on a rejoin operation (e.g.,
		/// they were historical only).
		/// </summary>
		bool RequireReassemblyOnRejoin { get; }
	}
}

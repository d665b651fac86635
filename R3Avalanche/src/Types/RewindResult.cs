using System;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Success is 0, so an unset value reads as success. Members are stored by number.
	/// </summary>
	[Serializable]
	public enum RewindResult
	{
		Success,
		
		/// <summary>
		/// No more earlier injects exist
		/// </summary>
		FailNoMoreEarlierInject,

		Unknown,

		/// <summary>
		/// Injects awaiting for inputs, cannot continue rewinding
		/// </summary>
		IsStillAwaitingInject
	}
}

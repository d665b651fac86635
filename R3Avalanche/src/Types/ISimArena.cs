using System.ServiceModel;
using R3.Avalanche.Apps;
using R3.Avalanche.Core;
using R3.Avalanche.Plugin;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// A shared interface between the local SimArena implementation,
	/// and the WCF Service or Client versions. It has all of the basic
	/// public properties of the SimArena.
	/// </summary>
	public interface ISimArena : ISimArenaWCF, ISimVariableManagement, ILocationManagement, IRobotManagement, IRadioChannelManager, ICameraSourceManagement, IOpinionListManagement, IWhiteboardManagement, ICommunicationsManagement, IReconnectibleService
    {
        /// <summary>
		/// Used by a client to register a target for requesting push notification of SimArena change events
		/// </summary>
		ISimArenaChangeTarget SimArenaChangeTarget { get; set; }

	}

	/// <summary>
	/// An interface which can be implemented by a change-notification target in cases
	/// where the SimArena here is a proxy and the actual implementation is remote.
	/// (We do NOT want changes to this to be wrapped in a contract)
	/// </summary>
	public interface ISimArenaChangeTarget
	{
		/// <summary>
		/// Takes one SimArenaEventArgs per call. It has no OperationContract attribute, unlike the
		/// ISimArenaWCF members, so implementers need no WCF attributes.
		/// </summary>
		void SimArenaChanged(SimArenaEventArgs args);
	}
}

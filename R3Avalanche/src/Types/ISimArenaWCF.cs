using System.ServiceModel;
using Ionic.Zip;
using R3.Avalanche.Apps;
using R3.Avalanche.Core;
using R3.Avalanche.Plugin;
using R3.Avalanche.Timeline;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// This is an interface defining functionality for the SimArena class
	/// infrastructure. It is likely to change significantly over the course of
	/// this project - and what will be "available" via WCF will also be changing.
	/// Many of these are not primary responsibilities of the SimArena.
	/// </summary>
	[ServiceContract(CallbackContract = typeof(ISimArenaListener))]
	public interface ISimArenaWCF : ISimVariableManagement, ILocationManagement, IRobotManagement, IRadioChannelManager, ICameraSourceManagement, IOpinionListManagement, IWhiteboardManagement, ICommunicationsManagement, IReconnectibleService
	{
		/// <summary>
		/// Only the getter is an operation, so remote callers can read role assignments but cannot
		/// replace them through this contract.
		/// </summary>
		IRoleAssignments RoleAssignments { [OperationContract] get; }

        /// <summary>
        /// A new user has connected to the SimArena hub.
        /// This leaves them stranded ("grabbing onto the repository
        /// through SimArenaClient") until HandleUserMovedToRole() is called.
        /// </summary>
        [OperationContract]
        void HandleUserConnected(string login);

        /// <summary>
        /// A user has disconnected from the SimArena hub.
        /// </summary>
        [OperationContract]
        void HandleUserDisconnected(string login);

		/// <summary>
		/// Fetch an entire clonable object graph of all SimArena state data
		/// for replay to a newly joining SimArena client from the hub.
		/// Sometimes used by passive recorders too.
		/// </summary>
		[OperationContract]
		SimArenaState GetCurrentState();

        /// <summary>
        /// Returns nothing to the caller. The interface declares ISimArenaListener as its callback
        /// contract, which is the channel the service has for calling clients back.
        /// </summary>
        [OperationContract]
        void FireAppCommandExecuted(AppCommand appCommand);
	}
}

using System;
using System.Linq;
using System.Windows.Forms;
using R3.Avalanche.Client;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Facilitator
{
	#region Types Exposed By IFacilitatorControlsPresenter
	/// <summary>
	/// Passed to IFacilitatorControlsPresenter.NotifyTabletopDisplayScreenStateChanged.
	/// </summary>
	public enum TabletopScreenState
	{
		InjectScreen
	}
	#endregion

	/// <summary>
	/// There are two state events: one for a change to the whole FacilitatorControlsState, and one
	/// whose StringEventArgs carries a string with a single property change.
	/// </summary>
	public interface IFacilitatorControls
	{
		event OnNewRemoteDeviceDetectedHandler OnNewRemoteDeviceDetected;
		event OnRemoteDeviceAuthorizationChangedHandler OnRemoteDeviceAuthorizationChanged;
		event EventHandler OnFacilitatorControlsEntireStateChanged;
		event EventHandler<StringEventArgs> OnFacilitatorControlsStatePropertyChanged;

		FacilitatorControlsState FacilitatorControlsState { get; }
		IClientSideSimulationModel CurrentSimulation { get; set; }

		void PauseSession(bool ignoreFailure);
		void UnpauseSession(bool ignoreFailure);
		void EndExercise(SessionCloseApproach approach, bool isRemoteDevice);
		void EndExercise(SessionCloseApproach approach, bool isRemoteDevice, string endingExerciseDescription);
		/// <summary>
		/// Results come back through out parameters, so implementations must assign them even when
		/// nothing moves.
		/// </summary>
		void FastForwardExercise(out FastForwardResult result);
		void RewindExercise(out RewindResult result);
		bool ReplayCurrentInject(bool replayEverywhere);
		void SetSpotlitPresentationSite(string presentationSite);
		void SetSpotlitPresentationSiteToLogin(string login);

		bool IsBlankScreenShown();
		void ShowBlankScreen();
		void HideBlankScreen();
		WhiteboardKey GetWhiteboardBeingShown();
		void ShowWhiteboard(WhiteboardKey whiteboard);
		void HideWhiteboard();
		/// <summary>
		/// askConfirmationIfEnd is the same flag that
		/// IFacilitatorControlDisplayActionHandler.HandleFacilitatorControlNoMoreEventsDetected
		/// takes.
		/// </summary>
		void ShowNext(bool askConfirmationIfEnd, out FastForwardResult result);
		void ShowPrevious(out RewindResult rewindResult);

		void RequestItemMove(Guid uniqueItemId, double newTime);
		void RequestItemDuplicate(Guid uniqueItemId, double newTime);
		void RequestChangeItemsEnabledState(Guid[] uniqueItemIds, bool newEnabledState);

		/// <summary>
		/// Begin and End come in pairs for each direction. IsScrolling reflects the state between
		/// them.
		/// </summary>
		void ScrollContentUpBegin();
		void ScrollContentUpEnd();
		void ScrollContentDownBegin();
		void ScrollContentDownEnd();
		bool IsScrolling { get; }

		void HandleDeviceAuthorizationRequested(string deviceId, string deviceName);
		DeviceAuthenticationStatus GetRemoteDeviceAuthorizationStatus(string deviceId);

		/// <summary>
		/// These three have the same signatures on IFacilitatorControlDisplayActionHandler.
		/// </summary>
		void ToggleGroupChat(bool enabled);
		void AcceptHandUpRequest(string roleTitle);
		void RejectHandUpRequest(string roleTitle);
		void PutMyHandUp();
		void PutMyHandDown();
		bool IsMyHandUp { get; }

		bool WouldNextInjectsInterruptBusyUsers { get; }
		bool WouldPreviousInjectsInterruptBusyUsers { get; }
	}

	/// <summary>
	/// Adds message and error events, the session, timeline and owner it works with, and the calls
	/// a facilitator controller drives.
	/// </summary>
	public interface IFacilitatorControlsPresenter : IFacilitatorControls
	{
		#region Additional events ... interface stuff tool specific to the presenter
		/// <summary>
		/// Raised when the presenter wants to display a message to the user
		/// </summary>
		event EventHandler<StringEventArgs> OnFacilitatorControlsMessage;
		/// <summary>
		/// Raised when the presenter wants to display an error message to the user
		/// </summary>
		event EventHandler<StringAndExceptionEventArgs> OnFacilitatorControlsError;
		#endregion
		#region Default Properties Required By Implementations Of IFacilitatorControlsPresenter
		/// <summary>
		/// The client system to receive updates from. This is to enable the remote control to
		/// pass though calls to verify the status of rejoin tokens and trigger a graceful failover.
		/// </summary>
		IClientSystem ClientSystem { get; set; }

		/// <summary>
		/// The object to monitor session events on
		/// </summary>
		IActiveSessionConnection ActiveSession { get; }

		/// <summary>
		/// The LookaheadTimeline object containing the current timeline
		/// </summary>
		LookaheadTimeline LookaheadTimeline { get; }

		/// <summary>
		/// The login for the current user
		/// </summary>
		string OwnerLogin { get; }

		/// <summary>
		/// The role title of the current user
		/// </summary>
		string OwnerRoleTitle { get; }
		
		/// <summary>
		/// Interface to allow us to drive client screens remotely with the facilitator screen
		/// </summary>
		IFacilitatorControlDisplayActionHandler DisplayActionHandler { get; set; }

		bool SessionEndedByRemote { get; }
		bool IsAnyInjectPlaying { get; }
		bool IsAnyInjectPlayingHere { get; }
		#endregion

		#region Uses of the members which are expected to be used by the FacilitatorController and its implementations
		bool IsVideoConferenceSupportedAtSite(string roleTitle);

		void AttachToCurrentSimulation(IClientSideSimulationModel cssm);
		void DetachFromCurrentSimulation();

		/// <summary>
		/// The controller wants the exercise to end now or ASAP
		/// </summary>
		void CloseSessionNowOrSoon();
		/// <summary>
		/// The controller wants the exercise to end but still wants to see students incoherent and upset at its abrupt conclusion
		/// </summary>
		void InterruptSessionNow();
		void EndFinalNotes();
		void ForceSessionClose();
		
		void NotifyTabletopDisplayScreenStateChanged(TabletopScreenState screenState);

		/// <summary>
		/// These take the new visibility or scroll ability as flags.
		/// </summary>
		void NotifyWhiteboardVisibilityChanged(bool whiteboardVisible);
		void NotifyBlankScreenVisibilityChanged(bool blankScreenVisible);
		void NotifyScrollingStatusChanged(bool canScrollUp, bool canScrollDown);

		/// <summary>
		/// Called to notify the controls presenter that the role on camera has changed.
		/// </summary>
		void NotifyRoleOnCameraChanged(string roleOnCamera);
		void NotifyIncomingChatMessage(InstantMessageDetails newMessage);
		void NotifyGroupChatChanged(bool groupChatEnabled);
		#endregion
	}	
}
namespace R3.Avalanche.Facilitator
{
	/// <summary>
	/// Assigned through IFacilitatorControlsPresenter.DisplayActionHandler. Its methods mirror the
	/// show, hide, next, previous, replay, scroll and chat members of IFacilitatorControls.
	/// </summary>
	public interface IFacilitatorControlDisplayActionHandler
	{
		void HandleFacilitatorControlShowBlankScreen();
		void HandleFacilitatorControlHideBlankScreen();

		void HandleFacilitatorControlShowWhiteboard(WhiteboardKey whiteboard);
		void HandleFacilitatorControlHideWhiteboard();

		/// <summary>
		/// Both results are out parameters and must be assigned before a normal return.
		/// </summary>
		void HandleFacilitatorControlShowNext(out FastForwardResult result); 
		void HandleFacilitatorControlShowPrevious(out RewindResult rewindResult);

		void HandleFacilitatorControlReplayCurrentInject();

		void HandleFacilitatorControlRequestEndExercise();
		void HandleFacilitatorControlNoMoreEventsDetected(bool askConfirmationIfEnd);

		void HandleScrollContentUpBegin();
		void HandleScrollContentUpEnd();
		void HandleScrollContentDownBegin();
		void HandleScrollContentDownEnd();
		bool IsScrolling { get; }

		WhiteboardKey GetWhiteboardBeingShown();
		bool IsBlankScreenShown();

		void ToggleGroupChat(bool enabled);
		void AcceptHandUpRequest(string roleTitle);
		void RejectHandUpRequest(string roleTitle);
	}
}

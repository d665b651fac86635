using System;
using System.Collections.Generic;
using System.ComponentModel;
using R3.Avalanche.Client;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Gross back-door events that get fed into the user interface to be displayed a dialog or status message.
	/// </summary>
	public interface ISimulationPresentationSystem : IInjectPresentationSystem
	{
        /// <summary>
        /// Adds a status history message to the (misleadingly named) User Status History / Debrief manager dialog.
        /// </summary>
        void AddToVisualHistory(string historyText);

        /// <summary>
        /// Append a synopsis and more detailed message to the list of status messages seen in the GUI for this user.
        /// </summary>
        void DisplayStatusMessage(string messageText, string detailsText);

        /// <summary>
        /// Cause the user being asked to acknowledge and exit out of a message said that this scenario is paused.
        /// </summary>
        void DisplayScenarioPaused();

        /// <summary>
        /// The user should be informed that the scenario has come to a conclusion.
        /// </summary>
        void DisplayScenarioEnded();

        /// <summary>
        /// An editable document or generic format script has a bunch of errors, which are presumably logged to the presentation system
        /// to inform the operator about it, so they can at least make sure that their script works out.
        /// </summary>
        void HandleScriptingError(List<string> errors);

        /// <summary>
        /// Bring up the facilitator video wizard. This does not make the video source or mirroring change take effect as yet.
        /// </summary>
        void HandleVideoSourceUpdate();

        /// <summary>
        /// Sets the internal item disabled status flag so that GROUP status item chats are disabled until env takes over.
        /// </summary>
        void ToggleGroupChat(bool enabled);

        /// <summary>
        /// Actually a global event no matter how it is implemented; it displays either the OS or our special GUI.
        /// </summary>
        void DisplaySessionResumed();

        /// <summary>
        /// Main user interface will show a countdown to let them know, possibly, to save what they are doing gone...
        /// </summary>
        void DisplaySessionEndingWarning(int closeTime, bool isFirstWarning);

        /// <summary>
        /// The shell we're in is about to vacate, so should close all windows.
        /// </summary>
        void DisplaySessionEnded();

        /// <summary>
        /// Don't blindside people by just terminating. Let's act like nothing is hapening!
        /// </summary>
        void DisplaySessionDisappeared();

        /// <summary>
        /// Displays a message for informing the user that a rejoin sequence is starting. Optional.
        /// </summary>
        void DisplayResumeStarted();

        /// <summary>
        /// A rejoin-progress companion to DisplayResumeStarted that shows which participants are
        /// still absent while the resume runs.
        /// </summary>
        void DisplayResumeAbsenteeUpdate(string[] absentees);

        /// <summary>
        /// Displays a comms peer bubble for informing the user that a new user has joined, if they are newly coming online
        /// for the first time or if they are re-joining.
        /// </summary>
        /// <remarks>
        /// No return value, since UI only notification. ICommunicationsHub handles request response.
        /// </remarks>
        void DisplayContactAdded(ICommunicationContact newContact);

        ///<summary>
        ///The object through which to invoke cross thread method calls from thread to UI thread.
        ///</summary>
        ISynchronizeInvoke Invoker { get; }

        /// <summary>
        /// Puts a new message (notes) on the rejoin screen with a specific timestamp.
        /// </summary>
        void HandleRejoinNotesAdded(string notes, DateTime timestamp);

        /// <summary>
        /// The server change log has been downloaded to the end.
        /// </summary>
        void HandleRejoinComplete();

        /// <summary>
        /// Received the gift, should be presented and dismissed somehow for plugins and defaults to handle
        /// </summary>
        void HandleIncomingGift(IGiftData gift, ref bool isPluginHandled);
    }
}

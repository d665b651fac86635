using System;
using R3.Avalanche.Conversation;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// EventArgs for the ConversationSubmission events
    /// </summary>
    public class ConversationSubmissionEventArgs : EventArgs
    {
        #region public instance members
        /// <summary>
        /// Constructor
        /// </summary>
        /// <remarks>
        /// Assumes that choice and conversationSegment are mutually exclusive.  One and only one should be null.
        /// </remarks>
        public ConversationSubmissionEventArgs(ConversationStatus status, TimeSpan startingSessionTime, string audioFilePath, ConversationChoice choice, string recordingFile, ConversationSegment conversationSegment)
        {
            // Values are stored as given and never change afterwards. Choice and segment are kept
            // by reference, so later changes to those objects show through.
            this.status = status;
            this.startingSessionTime = startingSessionTime;
            this.audioFilePath = audioFilePath;
            // The remarks require exactly one of choice and conversationSegment to be non-null.
            // Nothing here checks this, so handlers should test for null before use.
            this.choice = choice;
            this.recordingFile = recordingFile;
            this.currentSegment = conversationSegment;
        }

        /// <summary>
        /// The session time at which the conversation started
        /// </summary>
        public TimeSpan StartingSessionTime
        {
            get 
            { 
                return startingSessionTime; 
            }
        }

        /// <summary>
        /// The current status
        /// </summary>
        public ConversationStatus Status
        {
            get 
            { 
                return status; 
            }
        }

        /// <summary>
        /// file path for the audiofile.  valid only if status is ConversationStatus.StartingSegment
        /// </summary>
        public string AudioFilePath
        {
            get 
            { 
                // Whether this is meaningful depends on Status. Check Status first rather than
                // testing the path for null.
                return audioFilePath; 
            }
        }

        /// <summary>
        /// conversation choice that triggered the event.  valid only if status is ConversationStatus.Playing_FinishedChoiceList
        /// </summary>
        public ConversationChoice Choice
        {
            get 
            { 
                return choice; 
            }
        }

        /// <summary>
        /// the name of a file used to record the audio from a simulation.  valid only if status is ConversationStatus.Recording
        /// </summary>
        public string RecordingFile
        {
            get
            {
                return recordingFile;
            }
        }

        /// <summary>
        /// the ConversationSegment that triggered the event.
        /// </summary>
        public ConversationSegment CurrentSegment
        {
            get
            {
                return currentSegment;
            }
        }
        #endregion

        #region private instance members

        // The current status
        private readonly ConversationStatus status;

        // file path for the audiofile.  valid only if status is ConversationStatus.StartingSegment
        private readonly string audioFilePath;

        // conversation choice that triggered the event.  valid only if status is ConversationStatus.Playing_FinishedChoiceList
        private readonly ConversationChoice choice;

        // the name of a file used to record the audio from a simulation.  valid only if status is ConversationStatus.Recording
        private readonly string recordingFile;

        // the ConversationSegment that triggered the event.
        private readonly ConversationSegment currentSegment;

        // the session time at which the conversation started
        private readonly TimeSpan startingSessionTime;
        #endregion
    }
}

using System;
using System.Collections.Generic;
using R3.Avalanche.Conversation;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Carries the choices and button availability for one update of the conversation options.
    /// </summary>
    public class ConversationOptionsEventArgs : EventArgs
    {
        #region public members

        /// <summary>
        /// The lists are kept by reference, not copied. A handler that edits them changes the
        /// sender's lists, and later changes by the sender show through. Null lists pass through
        /// unchanged.
        /// </summary>
        public ConversationOptionsEventArgs(List<ConversationChoiceDuringPlayback> availableChoices, List<ConversationChoiceDuringPlayback> alreadyAskedChoices, bool hangupAvailable, bool defaultContinueAvailable, bool pleaseRepeatAvailable)
        {
            this.availableChoices = availableChoices;
            this.alreadyAskedChoices = alreadyAskedChoices;
            this.hangupAvailable = hangupAvailable;
            this.defaultContinueAvailable = defaultContinueAvailable;
            this.pleaseRepeatAvailable = pleaseRepeatAvailable;
        }

        /// <summary>
        /// Returns the same list instance that was passed in. readonly stops the field being
        /// reassigned, not the list being edited.
        /// </summary>
        public List<ConversationChoiceDuringPlayback> AvailableChoices
        {
            get
            {
                return availableChoices;
            }
        }

        public List<ConversationChoiceDuringPlayback> AlreadyAskedChoices
        {
            get
            {
                return alreadyAskedChoices;
            }
        }

        public bool HangupAvailable
        {
            get
            {
                return hangupAvailable;
            }
        }

        public bool DefaultContinueAvailable
        {
            get
            {
                return defaultContinueAvailable;
            }
        }

        public bool PleaseRepeatAvailable
        {
            get
            {
                return pleaseRepeatAvailable;
            }
        }

        #endregion

        #region private members 

        // list o' choices
        private readonly List<ConversationChoiceDuringPlayback> availableChoices;

        // a list of list of choices that have already been choosen
        private readonly List<ConversationChoiceDuringPlayback> alreadyAskedChoices;

        // the hangup button is visible if this is true
        private readonly bool hangupAvailable;

        // text information about what will happen with the default continue button.  valid only in ModalPagerConversationLogic
        // subscribes to this as a hint to the message controller
        private readonly bool defaultContinueAvailable;

        // true iff please repeat would have an effect. If the message doesn't repeat, then the ModalPager is expected 
        // to make the button disabled.  A check to enforce this rule is in the ModalPagerConversationLogic class.  
        // subscribes to this as a hint to the message controller
        private readonly bool pleaseRepeatAvailable;
        #endregion
    }

    /// <summary>
    /// event args for logging a segment on a conversation.  
    /// </summary>
    public class ConversationSegmentEventArgs : EventArgs
    {
        #region public members
        /// <summary>
        /// The segment and its recording state arrive together. Both are fixed for the life of the
        /// event.
        /// </summary>
        public ConversationSegmentEventArgs(ConversationSegment segment, SegmentRecordingState recordingState)
        {
            this.segment = segment;
            this.recordingState = recordingState;
        }

        public ConversationSegment Segment
        {
            get
            {
                return segment;
            }
        }

        public SegmentRecordingState RecordingState
        {
            get
            {
                return recordingState;
            }
        }
        #endregion

        #region private members
        private readonly ConversationSegment segment;
        private readonly SegmentRecordingState recordingState;
        #endregion
    }

    /// <summary>
    /// event args for logging that a conversation action should be taken in the system module.  
    /// The alternative to using an event for this is for the other modules to have direct references
    /// to the conversation module, which is also messy.  By using an event, we also allow an
    /// app to simply not support handling an event here.
    /// </summary>
    public class ConversationEventArgs : EventArgs
    {
        #region public members
        /// <summary>
        /// The conversation is stored as given, including null. Handlers that do not support the
        /// action can ignore the event.
        /// </summary>
        public ConversationEventArgs(ConversationPlan conversation)
        {
            this.conversation = conversation;
        }

        public ConversationPlan Conversation
        {
            get
            {
                return conversation;
            }
        }
        #endregion

        #region private members
        private readonly ConversationPlan conversation;
        #endregion
    }
}

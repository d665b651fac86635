/*
 * Declares a controller that plays a conversation plan. StartConversation begins a conversation,
 * and events report when conversations start and end, when segments start or begin listening, and
 * when choices become available or unavailable. The caller answers through the Notify methods with
 * a chosen, hangup or default choice. Properties expose whether a conversation is running, whether
 * it is waiting for a choice, the current choices, the hidden choice ids and the active segment.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Conversation;
using R3.Avalanche.Core;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A controller that causes GUI actions in a background thread
    /// </summary>
    public interface IConversationPlayController
    {
        event EventHandler<ConversationEventArgs> OnConversationStarted;
        event EventHandler<ConversationEventArgs> OnConversationEnded;
        event EventHandler<ConversationOptionsEventArgs> OnConversationChoicesAvailable;
        event EventHandler<ConversationSegmentEventArgs> OnConversationSegmentStarted;
        event EventHandler<ConversationSegmentEventArgs> OnConversationSegmentListeningStarted;
        event EventHandler OnConversationChoicesUnavailable;
        event EventHandler<StringEventArgs> OnHistoryLogConversationChoiceSelected;

        event EventHandler OnPauseChanged;

        bool IsConversationInProgress { get; }
        bool IsAwaitingChoiceSelection { get; }
        List<ConversationChoice> CurrentlyAvailableChoices { get; }
        Set<Guid> CurrentlyHiddenChoices { get; }
        ConversationSegment CurrentlyActiveSegment { get; }
        string OtherPartyName { get; set; }
        bool AllowSegmentFastForward { get; }

        void StartConversation(ConversationPlan conversationPlan);
        void StopConversation();

        void NotifyChoiceSelected(ConversationChoice choice);
        void NotifyHangupChoiceSelected();
        void NotifyDefaultChoiceSelected();

        bool Paused { get; set; }
        /// <summary>
        /// Pairs with AllowSegmentFastForward, which a caller can check before making this request.
        /// </summary>
        void RequestSegmentFastForward();
    }
}

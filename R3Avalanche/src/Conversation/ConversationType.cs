/*
 * Declares how a conversation segment continues after speaking, and which choice kinds exist.
 */
using R3.Avalanche.Types;
using R3.Avalanche.Common;


namespace R3.Avalanche.Conversation
{
	public enum ConversationSegmentBehaviour
	{
		SayItThenShowChoices,
		SayItThenKeepTalking,
		SayItThenWaitForUserReadyBeforeContinuing,
		SayItThenConversationEnds
	}

	public enum ConversationChoiceType 
	{
		Choice,
		EndConversation,
		/// <summary>
		/// Pinned to 3, so the later members take 4 to 8 and no member has the value 2.
		/// </summary>
		HangupChoice = 3,
		PleaseRepeatChoice,
		DefaultContinue,
		DiscardedBranchHolder,
		SomethingElse,
		SomethingFromBefore
	}
}

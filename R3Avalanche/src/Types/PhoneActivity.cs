/*
 * Phone call events as seen from the local user's side, plus speech from the conversation robot
 * and from participants.
 */
namespace R3.Avalanche.Types
{
	public enum PhoneActivity
	{
		MyPhoneRings,
		IAnswer,
		IReject,
		IDial,
		TheyAreBusy,
		TheyReject,
		ICancel,
		TheyDontAnswer,
		TheyAnswer,
		IHangUp,
		TheyHangUp,
		SystemForcedHangUp,
		ConversationRobotSpeak,
		ConversationParticipantSpeak
	}
}

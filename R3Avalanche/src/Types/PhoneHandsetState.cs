/*
 * States that a phone handset moves through during a call.
 */
namespace R3.Avalanche.Types
{
	public enum PhoneHandsetState
	{
		Idle,
		Ringing,
		AwaitingAnswer,
		OtherIsBusy,
		InCall,
		OtherHungUp,
		CalledFakePerson,
		IWantToHangUp,
		OtherRejects,
		CallLost,
		IRejects
	}
}

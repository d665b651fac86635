/*
 * Reports a handset's new state together with its current call.
 */
namespace R3.Avalanche.Types
{
	public delegate void PhoneHandsetChangeEventHandler(
		PhoneHandsetState handsetState,
		IPhoneCall callState
		);
}

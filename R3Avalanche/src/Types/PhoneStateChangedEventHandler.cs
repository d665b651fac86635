/*
 * Reports a call's details together with its new phone state.
 */
using R3.Avalanche.Plugin;

namespace R3.Avalanche.Types
{
    public delegate void PhoneStateChangedEventHandler(CallDetails details, PhoneState state);
}

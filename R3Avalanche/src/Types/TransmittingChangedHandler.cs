
/*
 * Callback passed the new RadioTransmitState when transmitting changes.
 */
namespace R3.Avalanche.Types
{
    public delegate void TransmittingChangedHandler(RadioTransmitState transmitState);
}

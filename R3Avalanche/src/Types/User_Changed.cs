/*
 * Sender-and-args callback for variable manager events.
 */
namespace R3.Avalanche.Types
{
    public delegate void VariableManagerEventHandler(object sender, VariableManagerEventArgs args);
}

/*
 * Standard sender-and-args callback for sim arena events.
 */
namespace R3.Avalanche.Types
{
    public delegate void SimArenaEventHandler(object sender, SimArenaEventArgs args);
}

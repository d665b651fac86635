/*
 * Adds a settable RobotId to an ISimScriptServerEffect.
 */
namespace R3.Avalanche.Types
{
    public interface IRobotCommand : ISimScriptServerEffect
    {
        string RobotId { get; set; }
    }
}

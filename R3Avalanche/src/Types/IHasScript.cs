/*
 * Declares one read-write ISimulationScript property for items that carry a script.
 */
namespace R3.Avalanche.Types
{
    public interface IHasScript
    {
        ISimulationScript Script { get; set; }
    }
}

/*
 * Declares read-only access to a scenario's key, details, structure and assessment guide.
 */
using R3.Avalanche.SimTypes;

namespace R3.Avalanche.Types
{
    public interface IScenarioContext
    {
        ScenarioElementKey Key { get;  }
        ScenarioDetails Details { get; }
        ScenarioStructure Structure { get; }
        AssessmentGuide Assessment { get; }
    }
}

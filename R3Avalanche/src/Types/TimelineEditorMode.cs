/*
 * Purpose the timeline editor serves: scenario editing, history assessment, or facilitator
 * control.
 */
namespace R3.Avalanche.Types
{
    public enum TimelineEditorMode
    {
        EditScenario,

        AssessHistory,

        FacilitatorControlPanel
    }
}

/*
 * Pairs a scenario's details with a login string and a flag for whether any session uses the
 * scenario; all three are set once in the constructor and are read-only afterwards.
 */
using System;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class EditableScenarioDetails
    {
        public ScenarioDetails Details { get; private set; }
        public string ModifiedLogin { get; private set; }
        public bool IsUsedByAnySession { get; private set; }

        public EditableScenarioDetails(ScenarioDetails scenarioDetails, string modifiedLogin, bool isUsedByAnySession)
        {
            Details = scenarioDetails;
            ModifiedLogin = modifiedLogin;
            IsUsedByAnySession = isUsedByAnySession;
        }
    }
}

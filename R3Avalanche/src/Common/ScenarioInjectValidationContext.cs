/*
 * Wraps one scenario inject together with its scenario context and a validation result, so that
 * inject checks can file errors and warnings under that inject's key and can describe the inject
 * in readable text.
 */
using GalaSoft.MvvmLight.Messaging;
using R3.Avalanche.Types;

namespace R3.Avalanche.Common
{
    public class ScenarioInjectValidationContext
    {
        public ScenarioEvent Inject { get; private set; }
        public ScenarioValidationResult Violations { get; private set; }
        public IScenarioContext ScenarioContext { get; private set; }

        public ScenarioInjectValidationContext(ScenarioEvent inject, IScenarioContext scenarioContext, ScenarioValidationResult violations)
        {
            this.Inject = inject;
            this.Violations = violations;
            this.ScenarioContext = scenarioContext;
        }

        /// <summary>
        /// Every AddError and AddWarning overload files its entry under Inject.Key, so callers
        /// never pass the key themselves.
        /// </summary>
        public void AddError(string errorText)
        {
            Violations.AddError(Inject.Key, errorText);
        }

        public void AddError(string errorText, string description)
        {
            Violations.AddError(Inject.Key, errorText, description);
        }

        public void AddWarning(string errorText)
        {
            Violations.AddWarning(Inject.Key, errorText);
        }

        public void AddWarning(string errorText, string description)
        {
            Violations.AddWarning(Inject.Key, errorText, description);
        }

        /// <summary>
        /// Uses the first storyboard whose region holds the inject's UniqueItemId, with its name in
        /// quotes, or else keeps "&lt;unknown&gt;". With exactly one storyboard the name is left
        /// out; otherwise it is appended, e.g. storyboards Main and Alt with the inject in Alt
        /// give: The X inject at T in the "Alt" storyboard.
        /// </summary>
        public string InjectLongDescription
        {
            get
            {
                string storyboardIdentifier = "<unknown>";
                var structure = ScenarioContext.Structure;
                // A null list of names counts as empty, which gives the longer form with
                // "<unknown>".
                string[] storyboardNames = structure.GetScenarioRegionNames() ?? new string[0];
                foreach (string storyboardName in storyboardNames)
                {
                    if (structure.GetScenarioRegion(storyboardName).GetItemByGuid(Inject.UniqueItemId) != null)
                    {
                        storyboardIdentifier = "\"" + storyboardName + "\"";
                        break;
                    }
                }

                string injectTypeString = ScenarioEvent.EventTypeToUserReadableString(Inject.EventType);
                string injectTimeString = TimeUtils.SessionTimeToString(Inject.TimeInSeconds);

                if (storyboardNames.Length == 1)
                {
                    return string.Format("The {0} inject at {1}", injectTypeString, injectTimeString);
                }
                return string.Format("The {0} inject at {1} in the {2} storyboard", injectTypeString, injectTimeString, storyboardIdentifier);
            }
        }
    }
}

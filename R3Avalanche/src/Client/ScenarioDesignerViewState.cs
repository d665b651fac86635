using System;
using System.Collections.Generic;
using R3.Avalanche.Utils;
using R3.Avalanche.Types;

namespace R3.Avalanche.Client
{
    /// <summary>
    /// Class that aims at capturing the designer's view state. 
    /// The content here will be different from the scenario but will add 
    /// to the scenario for the management of designer's different view state.
    /// </summary>
    [Serializable]
    public class ScenarioDesignerViewState
    {
        public string FocussedArea;
        public Dictionary<string, string> AreaState;
        public Dictionary<string, string> AdditionalAreaState;

        public ScenarioDesignerViewState(string focussedArea, Dictionary<string, string> areaState, Dictionary<string, string> additionalAreaState)
        {
            FocussedArea = focussedArea;
            // Copying into new dictionaries keeps later changes to the caller's dictionaries out
            // of this state. Null becomes empty.
            AreaState = new Dictionary<string, string>(areaState ?? new Dictionary<string, string>());
            AdditionalAreaState = new Dictionary<string, string>(additionalAreaState ?? new Dictionary<string, string>());
        }

        public ScenarioDesignerViewState Clone()
        {
            // Since the constructor copies both dictionaries, the clone shares no dictionary with
            // this instance.
            return new ScenarioDesignerViewState(FocussedArea, AreaState, AdditionalAreaState);
        }

        public override bool Equals(object obj)
        {
            ScenarioDesignerViewState otherViewState = obj as ScenarioDesignerViewState;
            if (otherViewState == null)
            {
                return false;
            }

            // Compare the focus area. //
            if (otherViewState.FocussedArea != FocussedArea)
            {
                return false;
            }

            // Compare the area state. //
            return StructureUtils.IsDictionaryEquals<string, string>(AreaState, otherViewState.AreaState);
        }

        /// <summary>
        /// Adding per-entry hashes makes the result independent of dictionary enumeration order.
        /// AdditionalAreaState is left out to match Equals, which ignores it.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = FocussedArea.GetHashCode();
            foreach (KeyValuePair<string, string> kv in AreaState)
            {
                hashCode += getStringHashCode(kv.Key);
                hashCode += getStringHashCode(kv.Value);
            }
                
            return hashCode;
        }
        private static int getStringHashCode(string text)
        {
            return string.IsNullOrEmpty(text) ? 0 : text.GetHashCode();
        }

        /// <summary>
        /// Do the mutually shared tabs match in both? If they do, then you know you can
        /// probably restore this state to the other one.
        /// </summary>
        public bool IsGuiStateAppropriate(ScenarioDesignerViewState targetViewState)
        {
            // If they are focussed on different views then they don't look right. //
            if (FocussedArea != targetViewState.FocussedArea)
            {
                return false;
            }

            // Look through the states for each tab and see if they match.
            // Only compare the ones that this tab knows about.
            foreach (KeyValuePair<string, string> kv in targetViewState.AreaState)
            {
                // Only keys in the target are checked, and extra keys here are ignored. For
                // example {a=1,b=2} here and {a=1} in the target gives true, and the reverse gives
                // false.
                if (!AreaState.ContainsKey(kv.Key))
                {
                    return false;
                }

                if (!Object.Equals(AreaState[kv.Key], kv.Value))
                {
                    return false;
                }
            }
            return true;
        }
    }
}

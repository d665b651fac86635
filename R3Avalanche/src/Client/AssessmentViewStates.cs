/*
 * Keeps which screen area has focus together with key/value state for that area, and bundles a
 * copy of that view state with a session history and assessment. AssessmentScreenViewState defines
 * equality over the focused area and AreaState only, and its hash code follows the same fields.
 * IsGuiStateAppropriate gives a looser test: it checks that one state contains another.
 * AssessmentInfoWithViewState builds its own instances from its arguments when constructed and
 * exposes them read-only.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Client
{
    [Serializable]
    public class AssessmentScreenViewState
    {
        public AssessmentScreenArea FocussedArea;
        public Dictionary<String, String> AreaState;
        public Dictionary<String, String> AdditionalAreaState;
        
        /// <summary>
        /// Both dictionaries are copied, so later edits to the caller's dictionaries do not reach
        /// this instance. A null argument becomes an empty dictionary.
        /// </summary>
        public AssessmentScreenViewState(AssessmentScreenArea focussedItem, Dictionary<String, String> areaState, Dictionary<String, String> additionalAreaState)
        {
            FocussedArea = focussedItem;
            AreaState = new Dictionary<string, string>(areaState ?? new Dictionary<string, string>());
            AdditionalAreaState = new Dictionary<string, string>(additionalAreaState ?? new Dictionary<string, string>());
        }

        /// <summary>
        /// The constructor copies the dictionaries, so editing the clone's AreaState leaves this
        /// instance unchanged. The strings themselves are shared.
        /// </summary>
        public AssessmentScreenViewState Clone()
        {
            return new AssessmentScreenViewState(FocussedArea, AreaState, AdditionalAreaState);
        }

        override public bool Equals(Object obj)
        {
            AssessmentScreenViewState other = obj as AssessmentScreenViewState;
            if (other == null) 
                return false; 
             
            if (other.FocussedArea != this.FocussedArea)
                return false;
            
            // we don't compare AdditionalAreaState

            return StructureUtils.IsDictionaryEquals(AreaState, other.AreaState); 
        }

        /// <summary>
        /// Per-entry hashes are summed, so the result does not depend on enumeration order. Like
        /// Equals, it leaves out AdditionalAreaState. Null and empty strings both add 0.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = FocussedArea.GetHashCode();
            
            foreach (KeyValuePair<string, string> keyValuePair in AreaState)
            {
                hashCode += getStringHashCode(keyValuePair.Key); 
                hashCode += getStringHashCode(keyValuePair.Value);
            }
            
            return hashCode;
         }

         private static int getStringHashCode(string text)
         {
             if (!String.IsNullOrEmpty(text))
                 return text.GetHashCode();
             return 0;
         }

        /// <summary>
        /// Returns true when the focused areas match and every key in the target's AreaState is
        /// present here with an equal value; extra keys here are ignored. Example: current {a:1,
        /// b:2} against target {a:1} gives true, but against {a:1, c:3} gives false. A target with
        /// an empty AreaState matches any state with the same focused area.
        /// </summary>
        public bool IsGuiStateAppropriate(AssessmentScreenViewState targetViewState)
        {
            AssessmentScreenViewState current = this;

            if (current.FocussedArea != targetViewState.FocussedArea)
                return false;

            foreach (KeyValuePair<string, string> targetElement in targetViewState.AreaState)
            {
                if (current.AreaState.ContainsKey(targetElement.Key) == false)
                    return false;

                if (Object.Equals(current.AreaState[targetElement.Key], targetElement.Value) == false)
                    return false;
            }

            return true;
        }
    }

    [Serializable]
    public class AssessmentInfoWithViewState
    {
        /// <summary>
        /// Goes through the main constructor, so the reference's view state is cloned again rather
        /// than shared.
        /// </summary>
        public AssessmentInfoWithViewState(AssessmentInfoWithViewState reference)
            : this(reference.history, reference.assessment, reference.ViewState)
        {
        }

        private SessionHistory history;
        private SessionAssessment assessment;
        private AssessmentScreenViewState viewState;
     
        
        /// <summary>
        /// The view state is cloned, so later edits to the passed-in object are not seen here. A
        /// null viewState throws NullReferenceException at the Clone call. History and assessment
        /// are each passed to their own type's constructor.
        /// </summary>
        public AssessmentInfoWithViewState(SessionHistory history, SessionAssessment assessment, AssessmentScreenViewState viewState)
        {
            this.history = new SessionHistory(history);
            this.assessment = new SessionAssessment(assessment);
            this.viewState = viewState.Clone();
        }

        public SessionHistory History { get { return this.history; } }
        public SessionAssessment Assessment { get { return this.assessment; } }
        public AssessmentScreenViewState ViewState { get { return this.viewState; } }

    }
}

/*
 * Holds a branch point's two target region names, for when its condition passes and when it fails,
 * along with a summary text. The two-argument constructor writes Synopsis and Details once, based
 * on the names it receives. Later property sets or region renames change the names but do not
 * rewrite Details. Equals compares all four string fields by value, and GetHashCode mixes the same
 * four fields, so equal objects hash alike. Clone is a memberwise copy, which here copies only
 * string references.
 */
using System;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class BranchPointContents : IScenarioEventContents, ICloneable
    {
        private string conditionPassedRegionName;
        private string conditionFailedRegionName;
        private string synopsis;
        private string details;
        /// <summary>
        /// Leaves every field null, so Synopsis and Details stay null until set through their
        /// properties.
        /// </summary>
        public BranchPointContents()
        {
        }

        public BranchPointContents(string conditionPassedRegionName, string conditionFailedRegionName)
        {
            this.conditionPassedRegionName = conditionPassedRegionName;
            this.conditionFailedRegionName = conditionFailedRegionName;
            synopsis = "Possible branch point";
            // A null or empty name reads as staying on the timeline. For example, ("North", null)
            // gives "If condition passed, branch to North, otherwise continue on same timeline".
            details = String.Format("If condition passed, {0}, otherwise {1}",
                                    String.IsNullOrEmpty(conditionPassedRegionName)
                                        ? "continue on same timeline"
                                        : String.Format("branch to {0}", conditionPassedRegionName),
                                    String.IsNullOrEmpty(conditionFailedRegionName)
                                        ? "continue on same timeline"
                                        : String.Format("branch to {0}", conditionFailedRegionName));
        }

        public string ConditionPassedRegionName
        {
            get { return conditionPassedRegionName; }
            set { conditionPassedRegionName = value; }
        }

        public string ConditionFailedRegionName
        {
            get { return conditionFailedRegionName; }
            set { conditionFailedRegionName = value; }
        }

        public string Synopsis
        {
            get { return synopsis; }
            set { synopsis = value; }
        }

        public string LongSynopsis
        {
            get { return Synopsis; }
        }

        public string Details
        {
            get { return details; }
            set { details = value; }
        }

        public bool IsChangeInvisibleToDesignerPreview(IScenarioEventContents obj, ScenarioEventType injectType)
        {
            // Ignores injectType and reports a change as invisible only when obj is a
            // BranchPointContents with all four fields equal.
            return Equals(obj);
        }

        public bool Equals(BranchPointContents obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // The static object.Equals handles nulls, so two null names count as equal, and it
            // compares strings by their text.
            return Equals(obj.conditionPassedRegionName, conditionPassedRegionName) &&
                   Equals(obj.conditionFailedRegionName, conditionFailedRegionName)
                   && Equals(obj.synopsis, synopsis) && Equals(obj.details, details);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Uses an exact type test, so an instance of a derived type never equals a plain
            // BranchPointContents.
            if (obj.GetType() != typeof (BranchPointContents))
            {
                return false;
            }
            return Equals((BranchPointContents) obj);
        }

        public override int GetHashCode()
        {
            // The unchecked block lets the multiply by 397 wrap on overflow instead of throwing. A
            // null field adds 0 before the XOR.
            unchecked
            {
                int result = (conditionPassedRegionName != null ? conditionPassedRegionName.GetHashCode() : 0);
                result = (result*397) ^ (conditionFailedRegionName != null ? conditionFailedRegionName.GetHashCode() : 0);
                result = (result*397) ^ (synopsis != null ? synopsis.GetHashCode() : 0);
                result = (result*397) ^ (details != null ? details.GetHashCode() : 0);
                return result;
            }
        }

        /// <summary>
        /// A branch point references no content ids, so this returns a new empty array on each
        /// call.
        /// </summary>
        public string[] GetAllUsedContentIds()
        {
            return new string[0];
        }

        public void ApplyGuidSubstitution(GuidSubstitutor substitutor)
        {

        }

        public void ApplyContentIdSubstitution(ContentIdSubstitutor contentIdSubstitutor, Guid ownerId)
        {
            
        }

        /// <summary>
        /// Checks both targets on their own, so a branch whose two targets share oldRegionName has
        /// both renamed. Details is not rebuilt here.
        /// </summary>
        public void ApplyRegionNameSubstitution(string oldRegionName, string newRegionName)
        {
            if(conditionFailedRegionName == oldRegionName)
            {
                conditionFailedRegionName = newRegionName;
            }
            if (conditionPassedRegionName == oldRegionName)
            {
                conditionPassedRegionName = newRegionName;
            }
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}

using System;
using Newtonsoft.Json.Linq;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Wrapper for a ScenarioEvent to use to compare with another ScenarioEvent.  Should only be used for comparison purposes,
    /// as Contents are not taken into account by GetHashCode.
    /// </summary>
    [Serializable]
    public class ScenarioEventEquivalenceWrapper
    {
        /// <summary>
        /// The wrapped ScenarioEvent
        /// </summary>
        private ScenarioEvent scenarioEvent;

        /// <summary>
        /// The wrapped event must not be null, because Equals and GetHashCode use it without
        /// checks.
        /// </summary>
        public ScenarioEventEquivalenceWrapper(ScenarioEvent scenarioEvent)
        {
            this.scenarioEvent = scenarioEvent;
        }

        /// <summary>
        /// Access to the underlying ScenarioEvent.
        /// </summary>
        public ScenarioEvent ScenarioEvent
        {
            get
            {
                return scenarioEvent;
            }
        }

        /// <summary>
        /// Checks if this ScenarioEventEquivalenceWrapper is logically equivalent to another ScenarioEventEquivalenceWrapper.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Null or a non-wrapper object is unequal. The compared fields are ContentId,
            // EventType, contents, Details, LongCaption, TimeInSeconds and custom data.
            if (obj is ScenarioEventEquivalenceWrapper)
            {
                ScenarioEvent scenarioEvent2 = ((ScenarioEventEquivalenceWrapper) obj).ScenarioEvent;
                if (this.ScenarioEvent.ContentId != scenarioEvent2.ContentId)
                {
                    return false;
                }
                if(this.ScenarioEvent.EventType != scenarioEvent2.EventType)
                {
                    return false;
                }
                // Contents and custom data are compared only when this side has a value. Contents
                // use their own Equals, so an inject type's Equals decides whether its changes
                // count; custom data is compared by its JSON content.
                if (this.ScenarioEvent.EventContents != null && !this.ScenarioEvent.EventContents.Equals(scenarioEvent2.EventContents))
                {
                    return false;
                }
                if (this.ScenarioEvent.Details != scenarioEvent2.Details)
                {
                    return false;
                }
                if (this.ScenarioEvent.LongCaption != scenarioEvent2.LongCaption)
                {
                    return false;
                }
                if (this.ScenarioEvent.TimeInSeconds != scenarioEvent2.TimeInSeconds)
                {
                    return false;
                }
                 if(this.ScenarioEvent._customData != null && !JToken.DeepEquals(this.ScenarioEvent._customData, scenarioEvent2._customData))
                {
                    return false;
                }
                return true;
            }
            else
            {
                return false;
            }            
        }

        /// <summary>
        /// Generates a hash code from the event type, detail, and long caption of a ScenarioEventEquivalenceWrapper.
        /// </summary>
        public override int GetHashCode()
        {
            // The hash uses a subset of the fields Equals compares, so equal wrappers always get
            // the same hash.
            int hashCode = scenarioEvent.EventType.GetHashCode();
            if (scenarioEvent.Details != null)
            {
                hashCode += scenarioEvent.Details.GetHashCode();
            }
            if (scenarioEvent.LongCaption != null)
            {
                hashCode += scenarioEvent.LongCaption.GetHashCode();
            }
            return hashCode;
        }
    }
}

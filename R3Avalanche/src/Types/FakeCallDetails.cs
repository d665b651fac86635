/*
 * Holds a read-only snapshot of a simulated phone call built from a phone ScenarioEvent: who
 * calls, what the call is about, which content it uses, whether it follows a conversation plan,
 * and an identifier. The source event is also kept for callers that need it.
 */
using System;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class FakeCallDetails
    {
        public readonly string CallerFullName;
        public readonly string CallSummary;
        public readonly string ContentId;
        public readonly bool UsesConversationPlan;
        public readonly Guid Guid;
        public readonly ScenarioEvent SourceInject; // optional injection if caller knows what injection to use

        /// <summary>
        /// Chains to the private constructor to copy the event's fields, then keeps the event
        /// itself; the event must not be null, since its members are read in the chain.
        /// </summary>
        public FakeCallDetails(ScenarioEvent phoneInject, bool usesConversationPlan)
            : this(
                phoneInject.SenderDescription,
                phoneInject.Details,
                phoneInject.ContentId,
                usesConversationPlan,
                phoneInject.UniqueItemId)
        {
            this.SourceInject = phoneInject;
        }

        private FakeCallDetails(
                string callerFullName,
                string callSummary,
                string contentId,
                bool usesConversationPlan,
                Guid guid)
        {
            this.CallerFullName = callerFullName;
            this.CallSummary = callSummary;
            this.ContentId = contentId;
            this.UsesConversationPlan = usesConversationPlan;
            // The call's Guid is the event's UniqueItemId, so two details built from the same
            // event share one identity.
            this.Guid = guid;
        }
    }
}

/*
 * Declares the details of one phone call: direction, whether the other side is a real person, the
 * other party, start time, session, content identifiers and a unique Guid.
 */
using R3.Avalanche.Client;

namespace R3.Avalanche.Types
{
    public interface IPhoneCall
    {
        bool IStartedThisCall { get; }
        bool IsCallToRealPerson { get; }
        ICommunicationContact OtherParty { get; }
        System.TimeSpan StartTime { get; }
        int SessionId { get; }
        string Category { get; }
        string ContentId { get; }
        string FakeIncomingCallSummary { get; }
        bool UsesConversationPlan { get; }
        System.Guid CallUniqueId { get; }
        /// <summary>
        /// IHangUp is the only settable member; every other member is read-only.
        /// </summary>
        bool IHangUp { get; set; }
    }
}

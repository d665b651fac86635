using System;
using R3.Avalanche.Plugin;

namespace R3.Avalanche.Plugin
{
    /// <summary>
    /// Contains details of a phone call including the time of the call, the
    /// direction of the call (i.e. incoming/outgoing), the name and phone number
    /// of the caller, and the name and phone number of the person receiving
    /// the call.
    /// </summary>
    [Serializable]
    public class CallDetails
    {
        /// <summary>
        /// This is a time within the simulation session, not a wall-clock time.
        /// </summary>
        private TimeSpan sessionTime;
        private PhoneCallDirection callDirection;
        /// <summary>
        /// No field is checked, so any of the names and numbers may be null or empty.
        /// </summary>
        private string callerName;
        private string callerNumber;
        private string recipientName;
        private string recipientNumber;

        /// <summary>
        /// Constructor accepting the session time, the call direction, the caller's name,
        /// the caller's number, the recipient's name, and the recipient's number.
        /// </summary>
        /// <param name="sessionTime">The session time when the phone call was made.</param>
        /// <param name="callDirection">The direction of the call (i.e. incoming/outgoing).</param>
        /// <param name="callerName">The name of the phone call's caller.</param>
        /// <param name="callerNumber">The phone number of the phone call's caller.</param>
        /// <param name="recipientName">The name of the phone call's recipient.</param>
        /// <param name="recipientNumber">The phone number of the phone call's recipient.</param>
        public CallDetails(TimeSpan sessionTime, PhoneCallDirection callDirection,
            string callerName, string callerNumber, string recipientName, string recipientNumber)
        {
            // The record is immutable after construction, because only getters are exposed.
            this.sessionTime = sessionTime;
            this.callDirection = callDirection;
            this.callerName = callerName;
            this.callerNumber = callerNumber;
            this.recipientName = recipientName;
            this.recipientNumber = recipientNumber;
        }

        /// <summary>
        /// Gets the session time of the phone call.
        /// </summary>
        public TimeSpan SessionTime
        {
            get { return sessionTime; }
        }

        /// <summary>
        /// Gets the direction of the phone call (i.e. incoming/outgoing).
        /// </summary>
        public PhoneCallDirection CallDirection
        {
            get { return callDirection; }
        }

        /// <summary>
        /// Gets the name of the phone call's caller.
        /// </summary>
        public string CallerName
        {
            get { return callerName; }
        }

        /// <summary>
        /// Gets the phone number of the phone call's caller.
        /// </summary>
        public string CallerNumber
        {
            get { return callerNumber; }
        }

        /// <summary>
        /// Gets the name of the phone call's recipient.
        /// </summary>
        public string RecipientName
        {
            get { return recipientName; }
        }

        /// <summary>
        /// Gets the phone number of the phone call's recipient.
        /// </summary>
        public string RecipientNumber
        {
            get { return recipientNumber; }
        }
    }
}

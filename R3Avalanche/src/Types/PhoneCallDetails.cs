using R3.Avalanche.Client;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A communication from the user participant specifically for phone calls.
    /// </summary>
    [System.Serializable]
    internal struct PhoneCallDetails
    {
        public ICommunicationContact Originator;
        public ICommunicationContact Recipient;
        public string ContentId;

        /// <summary>
        /// The constructor is private, so code outside the struct sets the public fields directly.
        /// </summary>
        private PhoneCallDetails(ICommunicationContact originator, ICommunicationContact recipient, string contentId)
        {
            Originator = originator;
            Recipient = recipient;
            ContentId = contentId;
        }
    }
}

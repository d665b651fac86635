using System;

namespace R3.Avalanche.Plugin
{
    /// <summary>
    /// A recipient named by a plugin for an e-mail, text message or phone call: a person of the
    /// exercise, a simulated person, or a plain address.
    /// </summary>
    [Serializable]
    public class CommunicationContactInfo
    {
        public enum CommunicationContactType
        {
            RealPerson,
            RobotPerson,
            Email
        }

        private readonly CommunicationContactType contactType;
        private readonly string name;

        public CommunicationContactInfo(CommunicationContactType contactType, string name)
        {
            this.contactType = contactType;
            this.name = name;
        }

        public CommunicationContactType ContactType
        {
            get { return contactType; }
        }

        public string Name
        {
            get { return name; }
        }
    }
}

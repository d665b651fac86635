/*
 * Event arguments for a session notification, carrying its type, the session's details and an
 * array of relevant people; all three are set once in the constructor and exposed read-only.
 */
#region Using Directives

using System;

using R3.Avalanche.SimTypes;

#endregion

namespace R3.Avalanche.Types
{
    [Serializable()]
    public class SessionNewsArgs : EventArgs
    {
        private SessionNewsType type;

        private SessionDetails sessionDetails;

        private string[] relevantPeople;

        public SessionNewsArgs(SessionNewsType type, SessionDetails sessionDetails, string[] relevantPeople) :
            base()
        {
            this.type = type;
            this.sessionDetails = sessionDetails;
            this.relevantPeople = relevantPeople;
        }

        public SessionNewsType Type
        {
            get
            {
                return type;
            }
        }

        public SessionDetails SessionDetails
        {
            get
            {
                return sessionDetails;
            }
        }

        public string[] RelevantPeople
        {
            get
            {
                // Returns the array passed to the constructor itself, not a copy.
                return relevantPeople;
            }
        }
    }
}

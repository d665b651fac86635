/*
 * Event arguments for a session state change, carrying the previous and new states; the
 * constructor takes the old state first, then the new one.
 */
using System;

namespace R3.Avalanche.Types
{
    public class SessionStateUpdateArgs : EventArgs
    {
        SessionState newState;
        SessionState oldState;

        public SessionStateUpdateArgs(SessionState oldState, SessionState newState)
        {
            this.oldState = oldState;
            this.newState = newState;
        }

        public SessionState OldState
        {
            get { return oldState; }
        }

        public SessionState NewState
        {
            get { return newState; }
        }
    }
}

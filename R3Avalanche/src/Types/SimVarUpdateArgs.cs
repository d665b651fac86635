/*
 * Event arguments wrapping one SimArenaVariablesUpdate, passed unchanged from the constructor to
 * the read-only UpdateDetails property.
 */
using System;

namespace R3.Avalanche.Types
{
    public class SimVarUpdateArgs : EventArgs
    {
        SimArenaVariablesUpdate updateDetails;

        public SimVarUpdateArgs(SimArenaVariablesUpdate updateDetails)
        {
            this.updateDetails = updateDetails;
        }

        public SimArenaVariablesUpdate UpdateDetails
        {
            get { return updateDetails; }
        }
    }
}

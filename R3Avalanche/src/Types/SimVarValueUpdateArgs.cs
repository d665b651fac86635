/*
 * Event arguments carrying changed values keyed by string; the dictionary is stored by reference,
 * so handlers share and can modify the sender's instance.
 */
using System;
using System.Collections.Generic;

namespace R3.Avalanche.Types
{
    public class SimVarValueUpdateArgs : EventArgs
    {
        Dictionary<string, object> changedValues;


        public SimVarValueUpdateArgs(Dictionary<string, object> changedValues)
        {
            this.changedValues = changedValues;
        }



        public Dictionary<string, object> ChangedValues
        {
            get { return changedValues; }
        }
    }
}

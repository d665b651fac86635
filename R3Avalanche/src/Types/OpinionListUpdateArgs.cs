using System;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Wraps one OpinionListState; the reference passed in is exposed as it is.
    /// </summary>
    public class OpinionListUpdateArgs : EventArgs
    {
        OpinionListState newOpinionList;            // Full replace for now, don't perceive it ever being more than a handful.

        public OpinionListUpdateArgs(OpinionListState newOpinionList)
        {
            this.newOpinionList = newOpinionList;
        }

        public OpinionListState NewOpinionList
        {
            get { return newOpinionList; }
        }
    }
}

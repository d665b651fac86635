using System;

namespace R3.Avalanche.Types
{
    // Useful to abuse if to let us pass in just a single boolean value to an event.

    public class BoolEventArgs : EventArgs
    {
        readonly bool isTrue;

        /// <summary>
        /// The single flag is fixed at construction and cannot change afterwards.
        /// </summary>
        public BoolEventArgs(bool value)
        {
            isTrue = value;
        }

        public bool IsTrue
        {
            get { return isTrue; }
        }
    }
}

/*
 * Event data carrying one string. Text can be reassigned, so a handler can hand a changed value
 * back to the code raising the event.
 */
using System;

namespace R3.Avalanche.Utils
{
    /// <summary>
    /// An EventArgs containing a string
    /// </summary>
    [Serializable]
    public class StringEventArgs : EventArgs
    {
        private string text;

        public StringEventArgs(string text)
        {
            this.text = text;
        }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }
    }
}

/*
 * Holds one text message at a given session time, with its sender, recipient and content. All of
 * these are set by the constructor and read through getters, and no argument is checked, so any of
 * them may be null.
 */
using System;

namespace R3.Avalanche.Plugin
{
    [Serializable]
    public class TextMessageDetails
    {
        private TimeSpan sessionTime;
        private string sender;
        private string to;
        private string content;

        public TextMessageDetails(TimeSpan sessionTime, string sender, string to, string content)
        {
            this.sessionTime = sessionTime;
            this.sender = sender;
            this.to = to;
            this.content = content;
        }

        public TimeSpan SessionTime
        {
            get { return sessionTime; }
        }

        public string Sender
        {
            get { return sender; }
        }

        public string To
        {
            get { return to; }
        }

        public string Content
        {
            get { return content; }
        }
    }
}

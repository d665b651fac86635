/*
 * Holds the fields of one email at a given session time: sender, To, Cc and Bcc recipients,
 * subject and body. All values are set once in the constructor and read through getter-only
 * properties, and the Serializable attribute lets the runtime serialize these fields.
 */
using System;

namespace R3.Avalanche.Plugin
{
    [Serializable]
    public class EmailDetails
    {
        private TimeSpan sessionTime;
        private string sender;
        private string to;
        private string subject;
        private string cc;
        private string bcc;
        private string content;

        /// <summary>
        /// No argument is checked, so any field may be null or empty.
        /// </summary>
        public EmailDetails(TimeSpan sessionTime, string sender, string to, string subject,
            string cc, string bcc, string content)
        {
            this.sessionTime = sessionTime;
            this.sender = sender;
            this.to = to;
            this.subject = subject;
            this.cc = cc;
            this.bcc = bcc;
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

        public string Subject
        {
            get { return subject; }
        }

        public string Cc
        {
            get { return cc; }
        }

        public string Bcc
        {
            get { return bcc; }
        }

        public string Content
        {
            get { return content; }
        }
    }
}

using System;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// event args for handling when a conversation segment needs to log data for the conversation history screen
    /// </summary>
    public class ConversationHistoryLogEventArgs : EventArgs
    {
        #region public members
        /// <summary>
        /// Both values are stored as passed and cannot change afterwards. Either may be null, and
        /// nothing here checks them.
        /// </summary>
        public ConversationHistoryLogEventArgs(string synopsis, string recordingFile)
        {
            this.synopsis = synopsis;
            this.recordingFile = recordingFile;
        }

        public string Synopsis
        {
            get
            {
                return synopsis;
            }
        }

        public string RecordingFile
        {
            get
            {
                return recordingFile;
            }
        }
        #endregion

        #region private members
        private readonly string synopsis;
        private readonly string recordingFile;
        #endregion
    }
}

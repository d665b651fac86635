/*
 * Implements IRadioTransmission from values fixed at construction, with no received data behind
 * it. ChannelId is not stored: it is read from the supplied RadioInjectContents on every access,
 * so it follows that object, and a null contents argument only fails when ChannelId is read.
 * DeferredDataId always throws, so callers must not ask this kind of transmission for deferred
 * data.
 */
using System;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// This is a dummy transmission used to represent a transmission without actually receiving real data.
    /// </summary>
    public class FakeRadioTransmission : IRadioTransmission
    {
        private string contentId;
        private RadioInjectContents radioInjectContents;
        private TimeSpan startTime;
        private int sessionId;
        private string category;

        public FakeRadioTransmission(RadioInjectContents radioInjectContents, string contentId, TimeSpan startTime, int sessionId, string category)
        {
            this.radioInjectContents = radioInjectContents;
            this.contentId = contentId;
            this.startTime = startTime;
            this.sessionId = sessionId;
            this.category = category;
        }

        #region IRadioTransmission Members

        public string ChannelId
        {
            get { return radioInjectContents.ChannelId; }
        }

        public TimeSpan StartTime
        {
            get { return startTime; }
        }

        public int SessionId
        {
            get { return sessionId; }
        }

        public string Category
        {
            get { return category; }
        }

        public string ContentId
        {
            get { return contentId; }
        }

        public string DeferredDataId
        {
            get { throw new Exception("Fake radio transmission doesn't have deferred data id since it's coming from inject. How's is this happening?"); }
        }

        #endregion

    }
}

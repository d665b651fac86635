/*
 * Holds one gift together with the time it was received, as a TimeSpan, and an opened flag that
 * starts false.
 */
using System;
using R3.Avalanche.Types;

namespace R3.Avalanche.Client
{
    public enum GiftRepositoryEventType
    {
        NewGiftAdded,
        NewSentGiftAdded,
        GiftMarkedOpened
    }

    public class GiftRepositoryEntry
    {
        private TimeSpan timeReceived;
        private IGiftData gift;
        private bool opened;

        public GiftRepositoryEntry(TimeSpan timeReceived, IGiftData gift)
        {
            this.timeReceived = timeReceived;
            this.gift = gift;
            opened = false;
        }

        public TimeSpan TimeReceived    {   get { return timeReceived;  }   }

        public IGiftData Gift   {   get { return gift;  }   }

        public bool Opened      {   get { return opened;    }   }

        /// <summary>
        /// Internal and one-way: only code in this assembly can set the flag, and nothing here
        /// clears it.
        /// </summary>
        internal void markOpened()      {   opened = true;  }
    }
}

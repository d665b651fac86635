/*
 * Event data for GiftRepository.Changed: what happened, which gift it concerns, and the caller's
 * silent flag, all fixed at construction.
 */
using System;
using R3.Avalanche.Types;

namespace R3.Avalanche.Client
{
    public class GiftRepositoryEventArgs : EventArgs
    {
        private GiftRepositoryEventType type;
        private IGiftData gift;
        private bool isSilent;

        public GiftRepositoryEventArgs(GiftRepositoryEventType type, IGiftData gift, bool isSilent)
            : base()
        {
            this.type = type;
            this.gift = gift;
            this.isSilent = isSilent;
        }

        public GiftRepositoryEventType Type {   get { return type;  }   }

        public IGiftData Gift {   get { return gift;  }   }

        public bool IsSilent {   get { return isSilent;  }   }
    }
}

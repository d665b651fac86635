/*
 * Tracks gifts received and sent: each gift gets a GiftRepositoryEntry that records when it
 * arrived and whether it has been opened. All entries sit in one list in arrival order, which
 * drives the unopened count and the next-unopened lookup, while two dictionaries keyed by the gift
 * find an entry by direction. Every addition and every first opening raises Changed, passing a
 * silent flag through to listeners.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Client
{
    public class GiftRepository
    {
        /// <summary>
        /// Order matters: NextUnopenedGift returns the earliest unopened entry in this list.
        /// </summary>
        private List<GiftRepositoryEntry> giftEntries;
        private Dictionary<IGiftData, GiftRepositoryEntry> outgoingGifts;
        private Dictionary<IGiftData, GiftRepositoryEntry> incomingGifts;

        public event GiftRepositoryEventHandler Changed;

        public GiftRepository()
        {
            giftEntries = new List<GiftRepositoryEntry>();
            outgoingGifts = new Dictionary<IGiftData, GiftRepositoryEntry>();
            incomingGifts = new Dictionary<IGiftData, GiftRepositoryEntry>();
        }

        public void AddIncomingGift(TimeSpan timeReceived, IGiftData gift, bool isSilent)
        {
            // Make a new repository entry for this gift. //
            GiftRepositoryEntry e = new GiftRepositoryEntry(timeReceived, gift);

            // Store the new gift in our list.  //
            GiftRepositoryEntry previous;
            // Gifts are matched by the dictionary's key comparison, so the same gift means
            // IGiftData values that the dictionary treats as equal keys.
            if (incomingGifts.TryGetValue(gift, out previous))
            {
                giftEntries.Remove(previous);
            }
            giftEntries.Add(e);
            // Adding the same gift again replaces its earlier list entry, so the list and the
            // map both hold only the newest entry.
            incomingGifts[gift] = e;

            fireChangedEvent(GiftRepositoryEventType.NewGiftAdded, gift, isSilent);
        }

        public void AddOutgoingGift(TimeSpan timeReceived, IGiftData gift)
        {
            // Make a new repository entry for this gift. //
            GiftRepositoryEntry e = new GiftRepositoryEntry(timeReceived, gift);
            // Sent gifts start opened, so they never add to UnopenedGiftCount or come back from
            // NextUnopenedGift.
            e.markOpened();

            // Store the new gift in our list.  //
            giftEntries.Add(e);
            outgoingGifts[gift] = e;

            // Notifications for sent gifts are always raised as silent.
            fireChangedEvent(GiftRepositoryEventType.NewSentGiftAdded, gift, true);
        }

        private GiftRepositoryEntry getEntryForGift(IGiftData gift)
        {
            // Outgoing is checked first, so a gift present in both maps resolves to its sent
            // entry.
            if (outgoingGifts.ContainsKey(gift))
            {
                return outgoingGifts[gift];
            }

            if (incomingGifts.ContainsKey(gift))
            {
                return incomingGifts[gift];
            }

            return null;
        }

        public void MarkGiftOpened(IGiftData gift, bool isSilent)
        {
            GiftRepositoryEntry entry = getEntryForGift(gift);
            // An unknown or already opened gift changes nothing and raises no event, so
            // GiftMarkedOpened fires at most once per entry.
            if (entry != null && !entry.Opened)
            {
                entry.markOpened();
                fireChangedEvent(GiftRepositoryEventType.GiftMarkedOpened, gift, isSilent);
            }
        }

        public bool IsGiftOpened(IGiftData gift)
        {
            GiftRepositoryEntry entry = getEntryForGift(gift);
            return (entry != null && entry.Opened);
        }

        public bool IsIncomingGift(IGiftData giftData)
        {
            return incomingGifts.ContainsKey(giftData);
        }

        public bool IsOutgoingGift(IGiftData giftData)
        {
            return outgoingGifts.ContainsKey(giftData);
        }

        /// <summary>
        /// Walks the whole list on each read, so the cost grows with the number of stored gifts.
        /// </summary>
        public int UnopenedGiftCount
        {
            get
            {
                int count = 0;
                foreach (GiftRepositoryEntry e in this.giftEntries)
                {
                    if (!e.Opened)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        public IGiftData NextUnopenedGift {
            get
            {
                if (this.giftEntries != null)
                {
                    foreach (GiftRepositoryEntry e in this.giftEntries)
                    {
                        if (!e.Opened)
                        {
                            return e.Gift;
                        }
                    }
                }
                return null;
            }        
        }

        private void fireChangedEvent(GiftRepositoryEventType type, IGiftData gift, bool isSilent)
        {
            if (Changed != null)
            {
                Changed(this, new GiftRepositoryEventArgs(type, gift, isSilent));
            }
        }
    }
}

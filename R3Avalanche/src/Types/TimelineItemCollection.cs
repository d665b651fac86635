using System.Collections;
using System.Collections.Generic;
using System;

namespace R3.Avalanche.Types
{
    // Class encapsulating a bunch of timeline items, identified by their Ids

    [Serializable]
    public class TimelineItemCollection
    {
        /// <summary>
        /// Holds the Ids as boxed ints, keeping duplicates and insertion order.
        /// </summary>
        private ArrayList itemIds;

        /// <summary>
        /// Construct an empty TimelineItemCollection
        /// </summary>
        public TimelineItemCollection()
        {
            itemIds = new ArrayList();
        }

        /// <summary>
        /// Construct a TimelineItemCollection from an array of timeline item Ids
        /// </summary>
        /// <param name="itemIdArray">Array of timeline item Ids</param>
        public TimelineItemCollection(int[] itemIdArray)
        {
            // A null array throws ArgumentNullException from ArrayList.
            itemIds = new ArrayList(itemIdArray);
        }
        
        /// <summary>
        /// Add to an existing TimelineItemCollection from an array of timeline item Ids
        /// </summary>
        /// <param name="itemIdArray">Array of timeline item Ids</param>
        public void AddItems(int[] itemIdArray)
        {
            // Appends after the Ids already held, so an Id added twice is stored twice.
            itemIds.AddRange(itemIdArray);
        }

        /// <summary>
        /// Array of timeline item Ids
        /// </summary>
        public int[] ItemIds
        {
            get
            {
                // Each read returns a new copy, so changing the returned array leaves the
                // collection unchanged.
                int[] idArray = new int[itemIds.Count];
                itemIds.CopyTo(idArray, 0);
                return idArray;
            }
        }
    }
}

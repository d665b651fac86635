/*
 * Serializable record of a server limit, the maximum group size, fixed at construction and
 * read-only afterwards.
 */
using System;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class ServerCapabilities
    {
        private int maxGroupSize;

		public ServerCapabilities(int maxGroupSize)
        {
            this.maxGroupSize = maxGroupSize;
        }

        public int MaxGroupSize
        {
            get { return maxGroupSize; }
        }
    }
}

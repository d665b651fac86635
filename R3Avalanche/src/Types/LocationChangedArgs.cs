/*
 * Event arguments carrying the new location summary, set once in the constructor and exposed
 * read-only.
 */
using System;

namespace R3.Avalanche.Types
{
    public class LocationChangedArgs : EventArgs
    {
        LocationSummary newLocation;

        public LocationChangedArgs(LocationSummary newLocation)
        {
            this.newLocation = newLocation;
        }

        public LocationSummary NewLocation
        {
            get { return newLocation; }
        }
    }
}

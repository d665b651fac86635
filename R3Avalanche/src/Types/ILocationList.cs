/*
 * Extends IAwareList<LocationSummary> with lookups by name or Guid, a containment test by name,
 * and name and summary array exports.
 */
using System;

namespace R3.Avalanche.Types
{
    public interface ILocationList : IAwareList<LocationSummary>
    {
        bool ContainsLocation(string locationName);
        string[] GetLocationNames();
        LocationSummary GetLocationByName(string locationName);
        LocationSummary[] ToArray();
        LocationSummary GetLocationByGuid(Guid locationId);
    }
}

using System;
using System.Runtime.Serialization;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// An ordered list of LocationSummary with lookups by name and by Guid.
	/// </summary>
	[Serializable]
	public class LocationCollection : AwareList<LocationSummary>, ILocationList
	{
		public LocationCollection()
		{
		}

		protected LocationCollection(SerializationInfo original_info, StreamingContext context)
			: base(original_info, context)
		{
		}
        
		/// <summary>
		/// A null reference gives an empty collection. Only references are copied, so the
		/// LocationSummary objects are shared.
		/// </summary>
		public LocationCollection(ILocationList reference)
		{
			if (reference != null)
				foreach (LocationSummary loc in reference)
					Add(loc);
		}

		public bool ContainsLocation(string locationName)
		{
			foreach (LocationSummary loc in this)
			{
				// Ordinal, case-sensitive comparison.
				if (loc.Name == locationName) return true;
			}
			return false;
		}

		//
		// Return an array of strings, each with the name of a location
		//
		public string[] GetLocationNames()
		{
			string[] locations = new string[Count];
			for (int i = 0; i < Count; i++)
			{
				locations[i] = this[i].Name;
			}
			return locations;
		}

		//
		// return details about a location identified by a string containing it's name.
		// returns null if no location is found.
		//
		public LocationSummary GetLocationByName(string locationName)
		{
			// When names repeat, the first match in list order wins.
			foreach (LocationSummary location in this)
				if (location.Name == locationName)
					return location;
			return null;
		}

		//
		// return details about a location identified by its GUID.
		// returns null if no location is found.
		//
		public LocationSummary GetLocationByGuid(Guid locationId)
		{
			// Guid.Empty is looked up like any other id here.
			foreach (LocationSummary location in this)
				if (location.Guid == locationId)
					return location;
			return null;
		}
	}
}

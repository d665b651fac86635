/*
 * A value type that names a timeline track by zone type, zone title and track id, with predefined
 * tracks for the fixed zones. Equality treats Global, Control, ApplicationStates, SimEnvironment
 * and SimulationWarnings each as one track whose title and id are ignored; every other zone
 * compares all three fields. GetHashCode follows the same split, so equal values hash alike.
 * Custom ISerializable code stores the three fields under prefixed keys through Versioning
 * helpers. ToReadableString turns a track into a phrase.
 */
using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	[Serializable]
	public struct TrackReference : IComparable,
		ISerializable
	{
		/// <summary>
		/// These static tracks are writable fields of a struct type, so reading one gives a copy.
		/// GLOBAL_TRACK's title plays no part in equality.
		/// </summary>
		public static TrackReference GLOBAL_TRACK = new TrackReference(ScenarioEventZone.Global, "All Participants");
		public static TrackReference CONTROL_TRACK = new TrackReference(ScenarioEventZone.Control, "");
		public static TrackReference SIMENVIRONMENT_TRACK = new TrackReference(ScenarioEventZone.SimEnvironment, "");
		public static TrackReference APPSTATE_TRACK = new TrackReference(ScenarioEventZone.ApplicationStates, "");
		public static TrackReference SIMWARNINGS_TRACK = new TrackReference(ScenarioEventZone.SimulationWarnings, "");
		public static TrackReference UNKNOWN_TRACK = new TrackReference(ScenarioEventZone.None, "");

		private ScenarioEventZone zoneType;
		private string zoneTitle;
		private Guid trackId;

		public TrackReference(TrackReference reference)
			: this(reference.zoneType, reference.zoneTitle, reference.trackId)
		{
		}

		public TrackReference(ScenarioEventZone zoneType, string zoneTitle)
			: this(zoneType, zoneTitle, Guid.Empty)
		{
		}

		public TrackReference(ScenarioEventZone zoneType, string zoneTitle, Guid trackId)
		{
			this.zoneType = zoneType;
			// A null title becomes empty, so zoneTitle is non-null after any public constructor or
			// ZoneTitle set. default(TrackReference) is the exception: its title is null.
			this.zoneTitle = zoneTitle ?? "";
			this.trackId = trackId;
		}

		private TrackReference(SerializationInfo original_info, StreamingContext context)
		{
			var info = Versioning.GetDeserializer(original_info, context, typeof(TrackReference));
			zoneType = (ScenarioEventZone)info.GetValue("TrackReference_zoneType", typeof(ScenarioEventZone));
			zoneTitle = (string)info.GetString("TrackReference_zoneTitle");
			trackId = (Guid)info.GetValue("TrackReference_trackId", typeof(Guid), Guid.Empty);
		}

		public void GetObjectData(SerializationInfo original_info, StreamingContext context)
		{
			var info = Versioning.GetSerializer(original_info, context, typeof(TrackReference));
			// These key names must match the ones the deserializing constructor reads; renaming a
			// key stops data saved under the old name from loading.
			info.AddValue("TrackReference_zoneType", zoneType);
			info.AddValue("TrackReference_zoneTitle", zoneTitle);
			info.AddValue("TrackReference_trackId", trackId);
		}

		/// <summary>
		/// Two Control tracks titled "A" and "B" are equal, while two Role tracks both titled "A"
		/// but with different track ids are not.
		/// </summary>
		public static bool operator ==(TrackReference track1, TrackReference track2)
		{
			if (track2.zoneType == track1.zoneType &&
			    titleIrrelevantForZoneEquality(track1.zoneType))
			{
				return true;
			}
			return track2.zoneTitle == track1.zoneTitle && track2.zoneType == track1.zoneType && track2.trackId == track1.trackId;
		}

		private static bool titleIrrelevantForZoneEquality(ScenarioEventZone zoneType)
		{
			return zoneType == ScenarioEventZone.Global ||
			       zoneType == ScenarioEventZone.Control ||
			       zoneType == ScenarioEventZone.ApplicationStates ||
			       zoneType == ScenarioEventZone.SimEnvironment ||
			       zoneType == ScenarioEventZone.SimulationWarnings;
		}

		public static bool operator !=(TrackReference track1, TrackReference track2)
		{
			return !(track1 == track2);
		}

		public override bool Equals(object obj)
		{
			return obj is TrackReference && this == (TrackReference)obj;
		}

		/// <summary>
		/// Matches operator ==: fixed zones hash by zone type alone, so Global tracks with
		/// different titles get the same hash, as their equality requires. The null check covers
		/// default(TrackReference).
		/// </summary>
		public override int GetHashCode()
		{
			var hash = zoneType.GetHashCode();
			if (!titleIrrelevantForZoneEquality(zoneType))
			{
				if (zoneTitle != null)
				{
					hash += zoneTitle.GetHashCode();
				}
				hash += trackId.GetHashCode();
			}
			return hash;
		}

		public override string ToString()
		{
			return string.Format("{0} Track '{1}'", zoneType, zoneTitle);
		}

		public string ToReadableString()
		{
			return ToReadableString(null);
		}

		/// <summary>
		/// Global and Control read as "everyone", and Location, Role and Person build a phrase from
		/// the title; for Person, userLookup is null when called through the parameterless
		/// overload. Any other zone throws NotImplementedException, including SimEnvironment,
		/// ApplicationStates, SimulationWarnings and None.
		/// </summary>
		public string ToReadableString(IUserDetailsSource userLookup)
		{
			switch (zoneType)
			{
				case ScenarioEventZone.Global:
                case ScenarioEventZone.Control:
					return "everyone";
				case ScenarioEventZone.Location:
					return string.Concat("everyone within '", zoneTitle, "'");
				case ScenarioEventZone.Role:
					return string.Concat("the person with the role '", zoneTitle, "'");
				case ScenarioEventZone.Person:
					return UserUtils.GetUserDisplayName(zoneTitle, userLookup);
				default:
					throw new NotImplementedException("Unknown recipient zone type");
			}
		}


		/// <summary>
		/// Setting Global clears the title. Other zone types keep the existing title, and trackId
		/// is never reset here.
		/// </summary>
		public ScenarioEventZone ZoneType
		{
			get { return zoneType; }
			set
			{
				zoneType = value;
				if (zoneType == ScenarioEventZone.Global)
				{
					zoneTitle = "";
				}
			}
		}

		public string ZoneTitle
		{
			get { return zoneTitle; }
			set { zoneTitle = value ?? ""; }
		}

		public Guid TrackId
		{
			get
			{
				return trackId;
			}
			set
			{
				trackId = value;
			}
		}

		/// <summary>
		/// Zone types and titles are compared the other way round, giving descending order: if this
		/// track has the larger ZoneType, the result is -1. Titles are compared even for zones
		/// whose equality ignores them, the track id is not compared at all, and any object that is
		/// not a TrackReference gives -1.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (obj is TrackReference)
			{
				var r = (TrackReference)obj;
				if (r.ZoneType < ZoneType) return -1;
				if (r.ZoneType > ZoneType) return 1;
				return r.ZoneTitle.CompareTo(zoneTitle);
			}
			return -1;
		}
	}
}

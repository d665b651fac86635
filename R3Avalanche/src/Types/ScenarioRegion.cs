/*
 * Implements a named, described region of a scenario timeline that holds ScenarioEvent items and
 * keeps their hierarchical keys in step with its own. The region key is built from the base guid.
 * Each add, remove or key change rewrites the affected events' keys so their parent is this
 * region, or the null key after removal; deserialization without a key rebuilds the key and
 * rewrites all of them. Serialization writes name, description and key after the base data. The
 * collision check decides, by track zone, whether an item may share a time with items already
 * there.
 */
using R3.Avalanche.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using R3.Avalanche.SimTypes;
using System.Text.RegularExpressions;

namespace R3.Avalanche.Types
{
	[Serializable]
	public class ScenarioRegion : TimelineRegionBase, ISerializable, IDeserializationCallback
	{
		/// <summary>
		/// Owning structure; not written by GetObjectData, so a deserialized region has none until
		/// ParentStructure is set.
		/// </summary>
		private ScenarioStructure parentStructure;
		private string description;
		private ScenarioElementKey key;

		/// <summary>
		/// Copy constructor: chains to the three-argument constructor, so the copy's key is made
		/// from the guid the base holds at that point, then passes reference and this to
		/// CopySafelyAcrossAppDomains.
		/// </summary>
		public ScenarioRegion(ScenarioStructure parentStructure, ScenarioRegion reference)
			: this(parentStructure, reference.name, reference.description)
		{
			CopySafelyAcrossAppDomains(reference, this);
		}

		public ScenarioRegion(ScenarioStructure parentStructure, string regionName, string description, double duration)
			: this(parentStructure, regionName, description)
		{
			this.duration = duration;
		}

		public ScenarioRegion(ScenarioStructure parentStructure, string regionName, string description)
		{
			key = ScenarioElementKey.CreateRegionKey(guid);
			this.parentStructure = parentStructure;
			this.name = regionName;
			this.description = description;
		}

		/// <summary>
		/// Copies name, description and the base details; key and parent structure stay as they
		/// are, and copying from itself returns at once.
		/// </summary>
		public void CopyDetailsFrom(string executorId, ScenarioRegion reference)
		{
			if (this == reference)
			{
				return;
			}

			// Copy everything over
			name = reference.name;
			description = reference.description;
			base.CopyDetailsFrom(executorId, reference);
		}

		protected ScenarioRegion(SerializationInfo original_info, StreamingContext context)
			: base(original_info, context)
		{
			ISerializationInfo my_info = Versioning.GetDeserializer(original_info, context, typeof(ScenarioRegion));
			name = my_info.GetString("ScenarioRegion_regionName");
			description = my_info.GetString("ScenarioRegion_description");
			// If this yields null, OnDeserialization later builds a key from guid and re-keys the
			// items.
			key = (ScenarioElementKey) my_info.GetValue("ScenarioRegion_key", typeof(ScenarioElementKey));
		}

		public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
		{
			base.GetObjectData(original_info, context);
			ISerializationInfo my_info = Versioning.GetSerializer(original_info, context, typeof(ScenarioRegion));
			my_info.AddValue("ScenarioRegion_regionName", name);
			my_info.AddValue("ScenarioRegion_description", description);
			my_info.AddValue("ScenarioRegion_key", key);
		}

		public override void OnDeserialization(object sender)
		{
			base.OnDeserialization(sender);

			if (key == null)
			{
				key = ScenarioElementKey.CreateRegionKey(guid);
				updateChildrensKeys();
			}
		}

		/// <summary>
		/// Only ScenarioEvent items are accepted; each is re-parented under this region's key
		/// before the base adds it, and any other item type throws.
		/// </summary>
		public override void AddItem(string executorId, ITimelineItem item, bool expandRegionToFit)
		{
			if (item is ScenarioEvent)
			{
				ScenarioEvent newEvent = (ScenarioEvent) item;
				newEvent.Key = ScenarioElementKey.CopyWithNewParent(key, newEvent.Key);
				base.AddItem(executorId, item, expandRegionToFit);
			}
			else
			{
				throw new Exception("Why are you adding a non-ScenarioEvent object to a ScenarioRegion?");
			}
		}

		/// <summary>
		/// Detaches the event by giving its key the null key as parent before the base removes it;
		/// other item types throw.
		/// </summary>
		public override void RemoveItem(string executorId, ITimelineItem item)
		{
			if (item is ScenarioEvent)
			{
				ScenarioEvent theEvent = (item as ScenarioEvent);
				theEvent.Key = ScenarioElementKey.CopyWithNewParent(ScenarioElementKey.NullKey, theEvent.Key);
				base.RemoveItem(executorId, theEvent);
			}
			else
			{
				throw new Exception("Why are you trying to remove a non-ScenarioEvent object from a ScenarioRegion?");
			}
		}

		/// <summary>
		/// Removes collision-immune items from the caller's existingItemsAtTime list in place, then
		/// applies per-zone rules. Global and Control items collide with any remaining item. A
		/// Location item collides with Global items, any Role item and items on the same Location
		/// track; a Role item collides with Global items, any Location item and items on the same
		/// Role track. Other zones never collide. Example: a Location item beside only a Control
		/// item and an item on another Location track is allowed.
		/// </summary>
		protected override bool willCauseNoCollisions(ITimelineItem item, TrackReference itemTrack, List<ITimelineItem> existingItemsAtTime, List<ITimelineItem> collisionImmuneItems, out string reasonForCollision)
		{
			if (existingItemsAtTime == null || existingItemsAtTime.Count == 0)
			{
				reasonForCollision = null;
				return true;
			}
			else
			{
				// Remove any items in the list that we don't care about
				if (collisionImmuneItems != null && collisionImmuneItems.Count > 0)
				{
					foreach (var collisionImmuneItem in collisionImmuneItems)
					{
						if (existingItemsAtTime.Contains(collisionImmuneItem))
						{
							existingItemsAtTime.Remove(collisionImmuneItem);
						}
					}
				}

				switch (itemTrack.ZoneType)
				{
					case ScenarioEventZone.Global:
					case ScenarioEventZone.Control:
						if (existingItemsAtTime.Count == 0)
						{
							reasonForCollision = null;
							return true;
						}
						else
						{
							reasonForCollision = SimTypesResources.MSG_TIMELINE_TIME_COLLISION;
							return false;
						}
					case ScenarioEventZone.Location:
						foreach (var itemAtTime in existingItemsAtTime)
						{
							if (itemAtTime.Track.ZoneType == ScenarioEventZone.Global)
							{
								reasonForCollision = SimTypesResources.MSG_TIMELINE_TIME_COLLISION;
								return false;
							}
							else if (itemAtTime.Track.ZoneType == ScenarioEventZone.Location
								&& object.Equals(itemAtTime.Track, itemTrack))
							{
								reasonForCollision = SimTypesResources.MSG_TIMELINE_TIME_COLLISION;
								return false;
							}
							else if (itemAtTime.Track.ZoneType == ScenarioEventZone.Role)
							{
								reasonForCollision = SimTypesResources.MSG_TIMELINE_TIME_COLLISION;
								return false;
							}
						}
						// If we reach this far, then no collisions have been found
						reasonForCollision = null;
						return true;
					case ScenarioEventZone.Role:
						foreach (var itemAtTime in existingItemsAtTime)
						{
							if (itemAtTime.Track.ZoneType == ScenarioEventZone.Global)
							{
								reasonForCollision = SimTypesResources.MSG_TIMELINE_TIME_COLLISION;
								return false;
							}
							else if (itemAtTime.Track.ZoneType == ScenarioEventZone.Location)
							{
								reasonForCollision = SimTypesResources.MSG_TIMELINE_TIME_COLLISION;
								return false;
							}
							else if (itemAtTime.Track.ZoneType == ScenarioEventZone.Role
								&& object.Equals(itemAtTime.Track, itemTrack))
							{
								reasonForCollision = SimTypesResources.MSG_TIMELINE_TIME_COLLISION;
								return false;
							}
						}
						// If we reach this far, then no collisions have been found
						reasonForCollision = null;
						return true;
					default:
						reasonForCollision = null;
						return true;
				}
			}
		}

		public ScenarioElementKey Key
		{
			get
			{
				// Rebuilds the key, keeping its parent, whenever the base guid no longer matches
				// the key's unique id, so callers always get a key naming the current guid.
				if (key.UniqueId != guid)
				{
					key = ScenarioElementKey.CreateRegionKey(key.Parent, guid);
				}

				return key;
			}
			set
			{
				// Setting a key also adopts its unique id as the region guid and re-keys every
				// contained event.
				key = value;
				guid = key.UniqueId;
				updateChildrensKeys();
			}
		}

		private void updateChildrensKeys()
		{
			// The ScenarioEvent loop cast holds because AddItem admits no other item type.
			foreach (ScenarioEvent innerEvent in allItems)
			{
				innerEvent.Key = ScenarioElementKey.CreateEventKey(key, innerEvent.UniqueItemId);
			}
		}

		public ScenarioStructure ParentStructure
		{
			get { return parentStructure; }
			set { parentStructure = value; }
		}

		public string Description
		{
			get { return description; }
			set { description = value; }
		}

		public override string ToString()
		{
			string result = String.Format("{0}: {1}\r\n", this.name, this.description);
			foreach (ITimelineItem item in allItems)
			{
				// Puts a tab before the first character of each line of the item's text, so A,
				// newline, B becomes tab A, newline, tab B; empty lines get no tab.
				result += Regex.Replace(item.ToString(), @"(^|\n)(.)", "$1\t$2");
			}
			return result;
		}

		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}

			ScenarioRegion that = obj as ScenarioRegion;
			if (that == null)
			{
				return false;
			}

			// Equality uses only name and description, not items, key or guid; GetHashCode hashes
			// just the name, which stays consistent with this.
			return
				Object.Equals(this.name, that.name) &&
				Object.Equals(this.description, that.description);
		}

		public override int GetHashCode()
		{
			return name.GetHashCode();
		}

		public string ToText()
		{
			return SerializeUtils.ToText(this);
		}

		public static ScenarioRegion FromText(string text)
		{
			// Returns null when the text deserializes to anything other than a ScenarioRegion.
			return SerializeUtils.FromText(text) as ScenarioRegion;
		}
	}
}

/*
 * Describes a scenario role: its RoleType, title, description, default location, image, colour and
 * optional parent role, along with the category, caption and icon text used to list it. Every
 * value constructor ends in the seven-argument one, which builds a role key with no parent.
 * Constructors without a guid argument make a new one. The copy constructor puts back the source
 * guid, parent role and cached location name. Serialization goes through Versioning with fallbacks
 * for fields that older files lack, and ResolveBackCompatibility later turns a stored location
 * name into defaultLocationGuid. Static factories build participant seats tied to a parent role,
 * and breakout rooms.
 */
using System;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class RoleSummary : ILibraryStorableItem, ICategorizableItem, IGuiEditableItem, IGuiViewableItem, IScenarioFeature, ICloneable, System.Runtime.Serialization.ISerializable
    {
        private const string NEW_ROLE_TITLE = "unknown";

        /// <summary>
        /// Identity that copies keep. It is compared in Equals and is the first hash input.
        /// </summary>
        private Guid guid;
        private ScenarioElementKey key;
        private RoleType roleType;
        private string title;
        private string description;
        /// <summary>
        /// Guid of the default location. Guid.Empty means none has been chosen or resolved.
        /// </summary>
        private Guid defaultLocationGuid;
        private string imageContentId;
        /// <summary>
        /// ARGB colour held as a long. It falls back to DEFAULT_ROLE_COLOR when a file lacks it.
        /// </summary>
        private long roleColorArgb;
        /// <summary>
        /// Guid of the role this one belongs to, set for participant seats. Guid.Empty means a root
        /// role. It is exposed both as ParentRoleId and as ParentFeatureId.
        /// </summary>
        private Guid parentRoleId;
        /// <summary>
        /// Location name as stored in older files. ResolveBackCompatibility uses it to find
        /// defaultLocationGuid, and functional roles show it in their sub-caption.
        /// </summary>
        private string cachedDefaultLocationName;

        public const string CATEGORY_NAME_FUNCTIONAL_ROLE = "Roles";
        public const string CATEGORY_NAME_PRESENTATION_SITE = "Presentation Sites";
        public const string CATEGORY_NAME_PARTICIPANT_SEAT = "Participant Seats";
        public const string CATEGORY_NAME_OBSERVER = "Observers";

        /// <summary>
        /// The ARGB value of Color.Transparent, used whenever no colour is given. It is static but
        /// not readonly, so assigning it changes the default for every later construction and
        /// deserialization.
        /// </summary>
        public static long DEFAULT_ROLE_COLOR = System.Drawing.Color.Transparent.ToArgb();

        #region ctors

        /// <summary>
        /// Gives a functional role titled unknown, with an empty description, no default location,
        /// the default colour and a new guid.
        /// </summary>
        public RoleSummary()
            : this(NEW_ROLE_TITLE, "", Guid.Empty)
        {

        }

        /// <summary>
        /// Returns a default role set to the given type. A type outside the five listed cases
        /// throws ArgumentOutOfRangeException, after the model has already been built.
        /// </summary>
        public static RoleSummary CreateNewRoleOfType(RoleType roleType)
        {
            var model = new RoleSummary();
            model.RoleType = roleType;
            switch (roleType)
            {
                case RoleType.FunctionalRole:
                    // ok
                    break;
                case RoleType.PresentationSite:
                    break;
                case RoleType.PresentationSiteWithoutFacilitator:
                    break;
                case RoleType.Observer:
                    break;
                case RoleType.TabletopParticipant:
                    break;
                default: throw new ArgumentOutOfRangeException("roleType");
            }
            return model;
        }
        /// <summary>
        /// Chains with a null image id and ends up as a functional role with the default colour.
        /// </summary>
        public RoleSummary(string title, string description, Guid defaultLocationGuid)
            : this(title, description, defaultLocationGuid, null)
        {
        }


        /// <summary>
        /// Every role built through this overload is a FunctionalRole with a new guid.
        /// </summary>
        public RoleSummary(string title, string description, Guid defaultLocationGuid, string imageContentId)
            : this(RoleType.FunctionalRole, title, description, defaultLocationGuid, imageContentId, DEFAULT_ROLE_COLOR)
        {
        }

        public RoleSummary(RoleType roleType, string title, string description, Guid defaultLocationGuid, string imageContentId)
            : this(Guid.NewGuid(), roleType, title, description, defaultLocationGuid, imageContentId, DEFAULT_ROLE_COLOR)
        {
        }

        public RoleSummary(RoleType roleType, string title, string description, Guid defaultLocationGuid, string imageContentId, long roleColorArgb)
            : this(Guid.NewGuid(), roleType, title, description, defaultLocationGuid, imageContentId, roleColorArgb)
        {
        }

        public RoleSummary(Guid guid, RoleType roleType, string title, string description, Guid defaultLocationGuid, string imageContentId)
            : this(guid, roleType, title, description, defaultLocationGuid, imageContentId, DEFAULT_ROLE_COLOR)
        {
        }

        /// <summary>
        /// Leaves parentRoleId as Guid.Empty and cachedDefaultLocationName as null. The key has no
        /// parent.
        /// </summary>
        public RoleSummary(Guid guid, RoleType roleType, string title, string description, Guid defaultLocationGuid, string imageContentId, long roleColorArgb)
        {
            this.guid = guid;
            key = ScenarioElementKey.CreateRoleKey(guid);
            this.roleType = roleType;
            this.title = title;
            this.description = description;
            this.defaultLocationGuid = defaultLocationGuid;
            this.imageContentId = imageContentId;
            this.roleColorArgb = roleColorArgb;
        }

        /// <summary>
        /// The chained constructor generates a guid and key that are overwritten below. The parent
        /// role and cached location name are not constructor arguments, so they are copied
        /// afterwards.
        /// </summary>
        public RoleSummary(RoleSummary reference)
            : this(reference.roleType, reference.title, reference.description, reference.defaultLocationGuid, reference.imageContentId, reference.roleColorArgb)
        {
            // base constructor assigns new Guid
            guid = reference.guid;
            // Rebuilt without a parent, so a parent on the source's key is not carried over.
            key = ScenarioElementKey.CreateRoleKey(guid);

            cachedDefaultLocationName = reference.cachedDefaultLocationName;
            parentRoleId = reference.parentRoleId;
        }

        public object GetKeyForDisplay()
        {
            return typeof(RoleSummary);
        }

        #endregion

        #region Serializing

        protected RoleSummary(System.Runtime.Serialization.SerializationInfo original_info, System.Runtime.Serialization.StreamingContext context)
        {
            // Fields read with a third argument get that value when a file lacks them. The guid,
            // title, description and image id come first.
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(RoleSummary));

            guid = (Guid)info.GetValue("RoleSummary_guid", typeof(Guid), Guid.Empty);

            // A file without a role type is read as a FunctionalRole.
            roleType = (RoleType)info.GetValue("RoleSummary_roleType", typeof(RoleType), RoleType.FunctionalRole);

            title = info.GetString("RoleSummary_title");
            description = info.GetString("RoleSummary_description");

            defaultLocationGuid = (Guid)info.GetValue("RoleSummary_defaultLocationGuid", typeof(Guid), Guid.Empty);

            imageContentId = info.GetString("RoleSummary_imageContentId");

            // A missing name is read as an empty string, which ResolveBackCompatibility then
            // skips.
            cachedDefaultLocationName = info.GetString("RoleSummary_defaultLocation", "");

            parentRoleId = (Guid)info.GetValue("RoleSummary_parentRoleId", typeof(Guid), Guid.Empty);

            roleColorArgb = info.GetInt64("RoleSummary_roleColorArgb", DEFAULT_ROLE_COLOR);

            // Handle old files without guids
            if (guid == Guid.Empty)
            {
                // No key is read. The Key getter rebuilds it from this guid.
                guid = Guid.NewGuid();
            }
        }

        public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo original_info, System.Runtime.Serialization.StreamingContext context)
        {
            // The names written here must match those read by the deserialization constructor. The
            // key is not written.
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(RoleSummary));

            info.AddValue("RoleSummary_guid", guid);

            info.AddValue("RoleSummary_roleType", roleType);

            info.AddValue("RoleSummary_title", title);
            info.AddValue("RoleSummary_description", description);

            info.AddValue("RoleSummary_defaultLocationGuid", defaultLocationGuid);

            info.AddValue("RoleSummary_imageContentId", imageContentId);

            // DoNotLocalize - backward compatibility for old scenario files
            info.AddValue("RoleSummary_defaultLocation", cachedDefaultLocationName);

            info.AddValue("RoleSummary_parentRoleId", parentRoleId);

            info.AddValue("RoleSummary_roleColorArgb", roleColorArgb);
        }

        #endregion

        #region Properties

        public Guid Guid
        {
            get
            {
                return guid;
            }
        }

        public ScenarioFeatureType FeatureType
        {
            get
            {
                return ScenarioFeatureType.Role;
            }
        }

        public System.Collections.Generic.IEnumerable<string> UsedContentIds
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Created from the guid when null. When UniqueId no longer matches the guid, it is
        /// recreated with the old key's Parent.
        /// </summary>
        public ScenarioElementKey Key
        {
            get
            {
                if (key == null)
                {
                    key = ScenarioElementKey.CreateRoleKey(guid);
                }
                else if (key.UniqueId != guid)
                {
                    key = ScenarioElementKey.CreateRoleKey(key.Parent, guid);
                }
                return key;
            }
            set
            {
                key = value;
            }
        }

        /// <summary>
        /// The title doubles as the library id, so retitling a role changes its Id.
        /// </summary>
        public string Id
        {
            get
            {
                return title;
            }
        }

        public RoleType RoleType
        {
            get
            {
                return roleType;
            }
            set
            {
                // Changing the type also moves the role to another category and flips
                // HasOwnInjectTrack, IsAutoGenerated and IsVideoConferencingSupported as needed.
                roleType = value;
                
            }
        }

        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        public void ApplyGuidSubstitution(GuidSubstitutor guidSubstitutor)
        {
            guid = guidSubstitutor.GetSubstitution(guid);
            if (key != null)
            {
                key.ApplyGuidSubstitution(guidSubstitutor);
            }
            // The linked location and parent role guids go through the same substitutor, so they
            // follow the remapped identities along with this role's own guid.
            defaultLocationGuid = guidSubstitutor.GetSubstitution(defaultLocationGuid);
            parentRoleId = guidSubstitutor.GetSubstitution(parentRoleId);
        }

        public void ApplyContentIdSubstitution(ContentIdSubstitutor contentIdSubstitutor)
        {
            // The role's guid string is passed along with the current image id, and the returned
            // id replaces imageContentId.
            imageContentId = contentIdSubstitutor.GetNewSubstitution(imageContentId, guid.ToString(), null);
        }

        public Guid DefaultLocationGuid
        {
            get
            {
                return defaultLocationGuid;
            }
            set
            {
                defaultLocationGuid = value;
            }
        }

        public string CachedDefaultLocationName
        {
            get
            {
                return cachedDefaultLocationName;
            }
            set
            {
                cachedDefaultLocationName = value;
            }
        }

        public string ImageContentId
        {
            get
            {
                return imageContentId;
            }
            set
            {
                imageContentId = value;
            }
        }

        public long RoleColorArgb
        {
            get
            {
                return roleColorArgb;
            }
            set
            {
                roleColorArgb = value;
            }
        }

        #region IScenarioFeature

        /// <summary>
        /// False only for participant seats and observers, which are exactly the types
        /// IsAutoGenerated reports as true. Every other type has its own track.
        /// </summary>
        public bool HasOwnInjectTrack
        {
            get
            {
                return roleType != RoleType.TabletopParticipant && roleType != RoleType.Observer;
            }
        }

        /// <summary>
        /// Guid.Empty for roles that have no parent.
        /// </summary>
        public Guid ParentFeatureId
        {
            get
            {
                return parentRoleId;
            }
        }

        public Guid ParentRoleId
        {
            get
            {
                return parentRoleId;
            }
            set
            {
                parentRoleId = value;
            }
        }
		
		/// <summary>
		/// True for participant seats and observers. CreateParticipantSeatRoleFor produces seats of
		/// this kind.
		/// </summary>
		public bool IsAutoGenerated
		{
			get
			{
                return roleType == RoleType.TabletopParticipant || roleType == RoleType.Observer;
			}
		}


        #endregion


        #endregion

        #region ICategorizableItem methods

        /// <summary>
        /// categoryStyle is ignored. Participant seats are listed under Presentation Sites along
        /// with both presentation site types; only functional roles and observers get categories of
        /// their own. An undefined type value throws.
        /// </summary>
        string ICategorizableItem.GetCategory(string categoryStyle)
        {
            switch (roleType)
            {
                case RoleType.FunctionalRole:
                    return CATEGORY_NAME_FUNCTIONAL_ROLE;
                case RoleType.PresentationSite:
                case RoleType.PresentationSiteWithoutFacilitator:
                    return CATEGORY_NAME_PRESENTATION_SITE;
                case RoleType.Observer:
                    return CATEGORY_NAME_OBSERVER;
                case RoleType.TabletopParticipant:
                    return CATEGORY_NAME_PRESENTATION_SITE;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        string ICategorizableItem.CategorizableItemCaption { get { return title; } }

        string ICategorizableItem.CategorizableItemSubCaption
        {
            get
            {

                // Example: description Runs logistics with cached name HQ gives "Runs logistics",
                // a newline, then "Located in HQ". With no description the result is only "Located
                // in HQ", and a null name leaves nothing after "Located in".
                if (roleType == RoleType.FunctionalRole)
                {
                    string locationString = string.Format("Located in {0}", cachedDefaultLocationName ?? "");
                    // DoNotLocalize - this is debugging info                      
                    string descriptionString = string.IsNullOrEmpty(description) ? "" : string.Format("{0}\n", description);
                    return string.Format("{0}{1}", descriptionString, locationString);
                }

                // ScenarioUtils.IsPresentationSite decides which types count here. Types it
                // rejects fall through to the seat check and then to an empty string.
                if (ScenarioUtils.IsPresentationSite(roleType))
                {
                    return "Presentation Site";
                }
                if (roleType == RoleType.TabletopParticipant)
                {
                    return "Participant Seat";
                }
                // else Observer
                return "";
            }
        }

        string ICategorizableItem.CategorizableItemIconKey
        {
            get
            {
                // Each known type has its own icon key. An undefined value falls back to the
                // functional role icon.
                switch (roleType)
                {
                    case RoleType.FunctionalRole:
                        return ("Role");
                    case RoleType.Observer:
                        return ("Observer");
                    case RoleType.PresentationSite:
                        return ("PresentationSite");
                    case RoleType.PresentationSiteWithoutFacilitator:
                        return ("PresentationSiteWithoutFacilitator");
                    case RoleType.TabletopParticipant:
                        return ("ParticipantSeat");
                    default:
                        // I hate having to pick a default that doesn't really make sense here, but I don't see any other choice 
                        return ("Role");
                }
            }
        }

        string ICategorizableItem.CategorizableItemTooltip
        {
            get
            {
                return string.Format("Role: {0}\n{1}", title, description);
            }
        }

        string ICategorizableItem.CategorizableItemFullDescription
        {
            get
            {
                return string.Format("{0}: {1}", title, description);
            }
        }

        string ICategorizableItem.CategorizableItemIndexKey
        {
            get
            {
                return title;
            }
        }

        #endregion ICategorizableItem methods

        /// <summary>
        /// True only for full presentation sites. The variant without a facilitator, which
        /// CreateBreakoutRoomRole uses, returns false.
        /// </summary>
        public bool IsVideoConferencingSupported
        {
            get { return roleType == RoleType.PresentationSite; }
        }


        /// <summary>
        /// Generate the Acronym used for example in the Observation List.
        /// </summary>
        public string RoleAcronym
        {
            get
            {
                // Keeps the first letter of each run of letters and every digit, in their original
                // case; any other character ends a run. Example: Fire Chief 2 keeps F, skips ire,
                // ends the run at the space, keeps C, skips hief and keeps 2, giving FC2.
                // Team3Lead gives T3L, because the digit also ends the letter run.
                System.Text.StringBuilder Result = new System.Text.StringBuilder();
                // True while the previous character was a letter.
                bool Space = false;
                for (int I = 0; I < title.Length; I++)
                {
                    char C = title[I];
                    if (Char.IsDigit(C))
                    {
                        Result.Append(C);
                        Space = false;
                    }
                    else if (Char.IsLetter(C))
                    {
                        if (!Space)
                            Result.Append(C);
                        Space = true;
                    }
                    else
                        Space = false;

                }
                return Result.ToString();
            }
        }

        #region ToString, equals, gethashcode methods


        /// <summary>
        /// Compares the guid, key, type, title, description, default location and image id. Colour,
        /// parent role and cached location name are not compared, so roles that differ only in
        /// those count as equal. The key is compared with the null-tolerant static Equals.
        /// </summary>
        public bool Equals(RoleSummary obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.guid.Equals(guid)
                   && Equals(obj.key, key)
                   && Equals(obj.roleType, roleType)
                   && Equals(obj.title, title)
                   && Equals(obj.description, description)
                   && obj.defaultLocationGuid.Equals(defaultLocationGuid)
                   && Equals(obj.imageContentId, imageContentId);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Needs an exact type match, so an instance of a derived type never equals a
            // RoleSummary.
            if (obj.GetType() != typeof(RoleSummary))
            {
                return false;
            }

            return Equals((RoleSummary)obj);
        }

        public TrackReference CreateTrackReference()
        {
            // The track reference names the role by its current title, alongside its guid.
            return new TrackReference(ScenarioEventZone.Role, title, guid);
        }

        public override int GetHashCode()
        {
            // Hashes the same seven fields Equals compares, folding each in by multiplying by 397
            // and then XOR. unchecked lets the multiply wrap on overflow, and null references
            // contribute 0. Every one of these fields can be edited, so editing a role changes its
            // hash while it sits in a hashed collection.
            unchecked
            {
                int result = guid.GetHashCode();
                result = (result * 397) ^ (key != null ? key.GetHashCode() : 0);
                result = (result * 397) ^ roleType.GetHashCode();
                result = (result * 397) ^ (title != null ? title.GetHashCode() : 0);
                result = (result * 397) ^ (description != null ? description.GetHashCode() : 0);
                result = (result * 397) ^ defaultLocationGuid.GetHashCode();
                result = (result * 397) ^ (imageContentId != null ? imageContentId.GetHashCode() : 0);
                return result;
            }
        }

        #endregion
        #region IGuiEditableItem

        public object Clone()
        {

            // The copy keeps the guid, parent role and cached location name. Its key is rebuilt
            // from the guid.
            return new RoleSummary(this);
        }

        public override string ToString()
        {
            // Just the title, unlike the richer categorized captions.
            return title;
        }

        #endregion

        /// <summary>
        /// Maps the location name cached from older files to a location guid. It returns unchanged
        /// when locations is null, the name is empty, or no location has that name. A match
        /// overwrites any defaultLocationGuid already set and leaves the cached name in place.
        /// </summary>
        public void ResolveBackCompatibility(ILocationList locations)
        {
            if (locations == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(cachedDefaultLocationName))
            {
                return;
            }

            LocationSummary match = locations.GetLocationByName(cachedDefaultLocationName);
            if (match == null)
            {
                return;
            }

            defaultLocationGuid = match.Guid;
        }

        public static RoleSummary CreateParticipantSeatRoleFor(RoleSummary roleBeingEdited)
        {
            // Starts as a default role with a new guid, then becomes a seat under the edited role.
            var result = new RoleSummary();

            result.RoleType = RoleType.TabletopParticipant;
            result.ParentRoleId = roleBeingEdited.Guid;
            // A newly generated short guid string goes after the fixed prefix. Since the title is
            // also the Id, each seat gets its own Id.
            result.Title = "Participant|||" + GuidUtils.NewShortGuidString();

            return result;
        }

        /// <summary>
        /// Example: roomNumber 3 gives "Breakout Room 3", a presentation site without a
        /// facilitator. It is listed under Presentation Sites, has its own inject track and does
        /// not support video conferencing.
        /// </summary>
        public static RoleSummary CreateBreakoutRoomRole(int roomNumber)
        {
            return new RoleSummary
            {
                RoleType = RoleType.PresentationSiteWithoutFacilitator,
                Title = "Breakout Room " + roomNumber
            };
        }
    }
}

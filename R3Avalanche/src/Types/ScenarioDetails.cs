/*
 * Holds a scenario's descriptive and version data: name, category, version numbers and dates,
 * flags, unique ids and a JSON custom-data bag. It also owns three sub-objects: the features, the
 * startup script and the player settings. Most property setters store a value only when it differs
 * and then raise OnChange, tagged Core unless a more specific change type applies. The copy
 * methods compare field by field, copy only what differs and raise a single event for the whole
 * batch. Serialization writes named values through Versioning wrappers, and after deserialization
 * a migration fills in role colours. The player settings must be re-subscribed whenever that
 * reference is replaced, so that their changes reach OnChange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;
using R3.Avalanche.Core;
using R3.Avalanche.Plugin;
using R3.Avalanche.Client;
using R3.Avalanche.SimTypes;
using R3.Avalanche.SimVars;
using R3.Avalanche.Utils;
using R3.Avalanche.Types.ScriptEffectListDumpVariation;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// This class holds general details about a scenario.
	/// </summary>
	[Serializable]
	[KnownType(typeof(List<SimulationScript>))]
	[KnownType(typeof(CommunicationMedium))]
	[KnownType(typeof(ChangeRobotGreetingEffectType))]
	[KnownType(typeof(SimEffectBase))]
	[KnownType(typeof(SimVarVisibilityUpdate))]
	[KnownType(typeof(ChangeRobotGreetingEffect))]
	[KnownType(typeof(PluginCommandEffect))]
	[KnownType(typeof(SVBoolChange))]
	[KnownType(typeof(SVNumChange))]
	[KnownType(typeof(SVStringChange))]
	[KnownType(typeof(SVTimeSpanChange))]
	[KnownType(typeof(RumbleScreenEffect))]
	[KnownType(typeof(ChangeRobotVisibilityEffect))]
	[KnownType(typeof(AppParameterType))]
	[KnownType(typeof(SVChangeBase))]
	[KnownType(typeof(AppCommandInfo))]
	[KnownType(typeof(ScenarioType))]
	[KnownType(typeof(ScenarioEventZone))]
	[KnownType(typeof(ForgetRobotContactedEffect))]
	[KnownType(typeof(ScenarioSourceType))]
	[KnownType(typeof(ScenarioElementKey))]
	[KnownType(typeof(ScenarioFeatureType))]
	[KnownType(typeof(ScenarioFeatures))]
	[KnownType(typeof(RoleType))]
	[KnownType(typeof(PlayerSettings))]
	[KnownType(typeof(SimulationScript))]
	[KnownType(typeof(ScenarioObjectivesReminderType))]
	[KnownType(typeof(SVBoolOperation))]
	[KnownType(typeof(SVBoolDisplayStyle))]
	[KnownType(typeof(SVStringOperation))]
	[KnownType(typeof(SVTimeSpanOperation))]
	[KnownType(typeof(ActionSignificance))]
	[KnownType(typeof(ExerciseEndingProximity))]
	[KnownType(typeof(CommunicationMedium))]
	[KnownType(typeof(ChangeRobotGreetingEffectType))]
	[KnownType(typeof(ScenarioEventType))]
	[KnownType(typeof(ApplicationLaunchEffect))]
	[KnownType(typeof(List<ChangeRobotVisibilityEffect>))]
	[KnownType(typeof(List<SimVarVisibilityUpdate>))]
	[KnownType(typeof(Dictionary<string, object>))]
	[KnownType(typeof(List<SimVarComparisonType>))]
	[KnownType(typeof(List<SimVarType>))]
	[KnownType(typeof(List<RadioChannelSummary>))]
	[KnownType(typeof(List<SimVarSummary>))]
	[KnownType(typeof(List<RobotSummary>))]
	[KnownType(typeof(List<RoleSummary>))]
	[KnownType(typeof(List<LocationSummary>))]
	[KnownType(typeof(List<WhiteboardImageSummary>))]
	[KnownType(typeof(ReadOnlySimVarCollection))]
	[KnownType(typeof(ReadOnlyRobotCollection))]
	[KnownType(typeof(ReadOnlyRoleCollection))]
	[KnownType(typeof(ReadOnlyLocationCollection))]
	[KnownType(typeof(ProcedureDocumentSummary))]
	[KnownType(typeof(List<ISimEffect>))]
	[KnownType(typeof(RadioChannelSummary))]
	[KnownType(typeof(RobotSummary))]
	[KnownType(typeof(RoleSummary))]
	[KnownType(typeof(LocationSummary))]
	[KnownType(typeof(WhiteboardImageSummary))]
	[KnownType(typeof(List<ApplicationLaunchEffect>))]
	[KnownType(typeof(List<ForgetRobotContactedEffect>))]
	[KnownType(typeof(List<ChangeRobotGreetingEffect>))]
	[KnownType(typeof(List<RumbleScreenEffect>))]
	[KnownType(typeof(List<SVTimeSpanChange>))]
	[KnownType(typeof(List<SVStringChange>))]
	[KnownType(typeof(List<SVNumChange>))]
	[KnownType(typeof(List<SVBoolChange>))]
	[KnownType(typeof(List<PluginCommandEffect>))]
	[KnownType(typeof(List<SVChangeBase>))]
	[KnownType(typeof(SimVarSummary))]
	[KnownType(typeof(List<SimEffectBase>))]
	public class ScenarioDetails : IHasScript, ISerializable, ICloneable, IGuiEditableItem, IGuiViewableItem, IDeserializationCallback
	{
		// Id given by the parameterless constructor.
		public const int 			DEFAULT_ID = -1;
		public const string			DEFAULT_NAME = "New Scenario";
        // Used by the parameterless constructor, by the FrameworkId getter when the field is null
        // or empty, and as the fallback when deserialized data has no framework id.
        public const string DEFAULT_FRAMEWORK_ID = "Standard";
        public const string DEFAULT_FRAMEWORK_ID_NEW_SCENARIO = "Advanced";
		public const string			DEFAULT_CATEGORY = "General";
		public const string			DEFAULT_CREATOR = "";
		public const string			DEFAULT_DESCRIPTION = "";
		public const string			DEFAULT_XML_VERSION = "0";
		public const string			DEFAULT_AVALANCHE_VERSION = "";
        public const string DEFAULT_EXERCISE_OBJECTIVES = "";
        public const string DEFAULT_EXERCISE_AIM = "";
        public const string DEFAULT_EXERCISE_SCOPE = "";
        public const string DEFAULT_HIDDEN_DESCRIPTION = "";
		public const int			DEFAULT_VERSION_NUMBER = 1;
		public const string			DEFAULT_VERSION_SYNOPSIS = "Original version";
		// A computed property, so each read returns the current UTC time. The constructor reads
		// this and DEFAULT_VERSION_DATE separately, so dateCreated and versionDate can differ by a
		// few ticks, which makes ToString add an "originally created" part.
		public static DateTime		DEFAULT_DATE_CREATED => DateTime.UtcNow;
		public static DateTime		DEFAULT_VERSION_DATE => DateTime.UtcNow;
		public const int			DEFAULT_LATEST_VERSION = 1;
		public const bool			DEFAULT_ACTIVE = false;
		public const bool			DEFAULT_LOCKED = false;
		public const bool			DEFAULT_GROUP_MODE = false;
		public const ScenarioType	DEFAULT_SCENARIO_TYPE = ScenarioType.RealTimeFunctionalExercise;
		public const string			DEFAULT_TABLETOP_LOCATION_NAME		= "Tabletop Venue";
		public const string			DEFAULT_FUNCTIONAL_LOCATION_NAME	= "Office";
        
        // Start time given by the parameterless constructor. It is the same value as
        // DateTime.MinValue.
        public static readonly DateTime NO_START_TIME_VALUE = DateTime.MinValue;

		private int					id;
		private string				name;
		private string				category;
		private string				frameworkId;
		private int					versionNumber;
		private string				versionSynopsis;
		private DateTime			versionDate;
		private int					latestVersion;
		private string				creator;
		private DateTime			dateCreated;
		private string				description;
		private string				exerciseObjectives;
		private string				exerciseAim;
		private string				exerciseScope;
		private string				hiddenDescription;
		// Compared, copied and serialized like the other core fields.
		private DateTime			startTime;
		// Owned collection of scenario features. The copy methods fill the existing instance
		// rather than sharing the reference's instance.
		private ScenarioFeatures	features;
		// Can be null here. The Script getter creates an empty SimulationScript on first read.
		private ISimulationScript	startupScript;
		private byte[]				imageData;
		private bool				active;
		private bool				locked;
		private bool				groupMode;
		// Not set by any constructor, not copied by the copy methods and not serialized, so it
		// stays null until Key or ScenarioKey is assigned.
		private ScenarioElementKey	key;
		private ScenarioType		scenarioType;
		private PlayerSettings		playerSettings;
		private bool				sharingEnabled;
		private TimeSpan			duration;
		private DateTime			lastModifiedTime;
		private ScenarioSourceType	source;
		private Guid				scenariouniqueid;
		private Guid				versionuniqueid;
		// Private JSON data. Every incoming JObject is copied into a new JObject so that edits
		// made by the caller do not reach this object. It is null only when the full constructor
		// gets a null customData or when such an object is copied.
		private JObject				_customData;
		
		// Each read builds a new LocationSummary, so a caller that edits the returned object does
		// not change what the next caller gets. The role properties below work the same way.
		public static LocationSummary DEFAULT_TABLETOP_LOCATION
		{
			get { return new LocationSummary(DEFAULT_TABLETOP_LOCATION_NAME, "The location where the tabletop exercise is taking place."); }
		}
		public static LocationSummary DEFAULT_FUNCTIONAL_LOCATION
		{
			get { return new LocationSummary(DEFAULT_FUNCTIONAL_LOCATION_NAME, "The office at which my role is performed."); }
		}
		public static RoleSummary DEFAULT_TABLETOP_ROLE
		{
			get { return new RoleSummary(RoleType.PresentationSite, "Presentation Site 1", "The main presentation display and audio recording site for the tabletop exercise.", Guid.Empty, null); }
		}
		public static RoleSummary DEFAULT_FUNCTIONAL_ROLE
		{
			get { return new RoleSummary(RoleType.FunctionalRole, "Employee", DEFAULT_DESCRIPTION, Guid.Empty, null); }
		}

        // Raised synchronously by fireChange, with the kind of change that happened.
        public event Action<ScenarioDetailsChangeType> OnChange;

        // Leaves features, startupScript, playerSettings, key, creator, description and imageData
        // null, sharingEnabled false and duration zero. No player settings are subscribed.
        public ScenarioDetails()
		{
			id				= DEFAULT_ID;
			name			= DEFAULT_NAME;
			category		= DEFAULT_CATEGORY;
            frameworkId     = DEFAULT_FRAMEWORK_ID;
			versionNumber	= DEFAULT_VERSION_NUMBER;
			versionSynopsis = DEFAULT_VERSION_SYNOPSIS;
			versionDate		= DEFAULT_VERSION_DATE;
			latestVersion	= DEFAULT_LATEST_VERSION;
            startTime       = NO_START_TIME_VALUE;
			dateCreated		= DEFAULT_DATE_CREATED;
			exerciseObjectives	    = DEFAULT_EXERCISE_OBJECTIVES;
            exerciseAim             = DEFAULT_EXERCISE_AIM;
            exerciseScope           = DEFAULT_EXERCISE_SCOPE;
			active			= DEFAULT_ACTIVE;
			locked			= DEFAULT_LOCKED;
			groupMode		= DEFAULT_GROUP_MODE;
			scenarioType	= ScenarioType.RealTimeFunctionalExercise;

			// This constructor leaves lastModifiedTime at DateTime.MinValue, whereas the full
			// constructor starts it at versionDate.
			lastModifiedTime = DateTime.MinValue;
			source = ScenarioSourceType.User;
            // Each new instance gets fresh ids, so two default objects never compare equal.
            scenariouniqueid = Guid.NewGuid();
            versionuniqueid = Guid.NewGuid();


            _customData = new JObject();
		}

		// latestVersion is not a parameter, so it keeps the int default of 0 until it is set. A
		// sharing flag, a duration and a key are not taken either.
		public ScenarioDetails(int id, string name, string category, string frameworkId, int versionNumber, string versionSynopsis, DateTime versionDate,
			string creator, DateTime created, string description, string hiddenDesc, DateTime startTime, ScenarioFeatures features,
			ISimulationScript startupScript, byte[] imageData, bool active, bool locked, bool groupMode, ScenarioType scenarioType,
			string exerciseObjectives, string exerciseAim, string exerciseScope, PlayerSettings playerSettings, JObject customData)
		{
			this.id				= id;
			this.name			= name;
			this.category		= category;
            this.frameworkId    = frameworkId;
			this.versionNumber	= versionNumber;
			this.versionSynopsis= versionSynopsis;
			this.versionDate	= versionDate;
			this.creator		= creator;
			this.dateCreated	= created;
			this.description	= description;
			this.exerciseObjectives = exerciseObjectives;
            this.exerciseAim = exerciseAim;
            this.exerciseScope = exerciseScope;
			this.hiddenDescription	= hiddenDesc;
       		this.startTime      = startTime;
			this.features		= features;
			this.startupScript	= startupScript;
			this.imageData		= imageData;
			this.active			= active;
			this.locked			= locked;
			this.groupMode		= groupMode;
			this.scenarioType	= scenarioType;
			// A null argument is replaced by a new PlayerSettings, so this constructor always has
			// settings to subscribe to.
			this.playerSettings = playerSettings ?? new PlayerSettings();

			subscribePlayerSettings(this.playerSettings);

			lastModifiedTime = versionDate;
			source = ScenarioSourceType.User;
            // Fresh ids are generated whatever the arguments are. Two objects built from identical
            // arguments therefore differ in both ids and do not compare equal.
            scenariouniqueid = Guid.NewGuid();
            versionuniqueid = Guid.NewGuid();

			this._customData          = customData != null ? new JObject(customData) : null;
		}

		// Fills a blank instance through copyDetailsFrom. All fields start at their defaults, so
		// every non-null sub-object of the reference is rebuilt as a new instance here. No event
		// is raised, and key is not copied.
		public ScenarioDetails(ScenarioDetails reference)
		{
			copyDetailsFrom(reference);
		}

		/// <summary>
		/// Gets the key to use to display this scenario details object
		/// </summary>
		/// <returns></returns>
		public object GetKeyForDisplay()
		{
			// Every instance returns the same key, its type, so all scenario details share one
			// display.
			return typeof(ScenarioDetails);
		}

		// Copies everything, including the sub-objects, and raises a single Total event only if at
		// least one value differed.
		public void CopyDetailsFrom(ScenarioDetails reference)
		{
			if (copyDetailsFrom(reference))
			{
				fireChange(ScenarioDetailsChangeType.Total);
			}
		}

		// Copies the core fields first, then the sub-objects. The sub-objects are copied into this
		// object's own instances, which are created when missing, so this object never shares a
		// features, script or settings instance with the reference. Reusing the existing player
		// settings instance also keeps its subscription in place.
		private bool copyDetailsFrom(ScenarioDetails reference)
		{
			bool changeDetected = copyCoreDetailsFrom(reference);

			if (!Equals(features, reference.features))
			{
				if (features == null)
				{
					features = new ScenarioFeatures();
				}
				features.CopyDetailsFrom(reference.Features);
				changeDetected = true;
			}

			if (!Equals(startupScript, reference.startupScript))
			{
				if (startupScript == null)
				{
					startupScript = new SimulationScript();
				}
				startupScript.CopyDetailsFrom(reference.startupScript);
				changeDetected = true;
			}

            // When new player settings are created they are subscribed before the copy, so that
            // later changes to them raise PlayerSettings events.
            if (!Equals(playerSettings, reference.playerSettings))
            {
                if (playerSettings == null)
                {
                    playerSettings = new PlayerSettings();
                    subscribePlayerSettings(playerSettings);
                }
                playerSettings.CopySettingsFrom(reference.PlayerSettings);
                changeDetected = true;
            }


            return changeDetected;
		}

		// Copies only the scalar fields, the ids and the custom data, and leaves features, script
		// and player settings alone. It raises one Core event if anything differed.
		public void CopyCoreDetailsFrom(ScenarioDetails reference)
		{
			if (copyCoreDetailsFrom(reference))
			{
				fireChange(ScenarioDetailsChangeType.Core);
			}
		}

		// Reads the reference mostly through its properties. The Category and FrameworkId getters
		// replace null or empty values with defaults and store them in the reference. For example,
		// a reference whose category is "" yields "General" here, and its own field becomes
		// "General" as well.
		private bool copyCoreDetailsFrom(ScenarioDetails reference)
		{
			bool changeDetected = false;

			if (id != reference.Id)
			{
				id = reference.Id;
				changeDetected = true;
			}
			if (name != reference.Name)
			{
				name = reference.Name;
				changeDetected = true;
			}
			if (category != reference.Category)
			{
				category = reference.Category;
				changeDetected = true;
			}
			if (frameworkId != reference.FrameworkId)
			{
                frameworkId = reference.FrameworkId;
				changeDetected = true;
			}
			if (versionNumber != reference.VersionNumber)
			{
				versionNumber = reference.VersionNumber;
				changeDetected = true;
			}
			if (versionSynopsis != reference.VersionSynopsis)
			{
				versionSynopsis = reference.VersionSynopsis;
				changeDetected = true;
			}
			if (versionDate != reference.VersionDate)
			{
				versionDate = reference.VersionDate;
				changeDetected = true;
			}
			if (latestVersion != reference.LatestVersion)
			{
				latestVersion = reference.LatestVersion;
				changeDetected = true;
			}
			if (creator != reference.Creator)
			{
				creator = reference.Creator;
				changeDetected = true;
			}
			if (dateCreated != reference.DateCreated)
			{
				dateCreated = reference.DateCreated;
				changeDetected = true;
			}
			if (description != reference.Description)
			{
				description = reference.Description;
				changeDetected = true;
			}
			if (exerciseObjectives != reference.ExerciseObjectives)
			{
				exerciseObjectives = reference.ExerciseObjectives;
				changeDetected = true;
			}
			if (exerciseAim != reference.ExerciseAim)
			{
				exerciseAim = reference.ExerciseAim;
				changeDetected = true;
			}
			if (exerciseScope != reference.ExerciseScope)
			{
				exerciseScope = reference.ExerciseScope;
				changeDetected = true;
			}
			if (hiddenDescription != reference.HiddenDescription)
			{
				hiddenDescription = reference.HiddenDescription;
				changeDetected = true;
			}
            if (startTime != reference.StartTime)
            {
                startTime = reference.StartTime;
                changeDetected = true;
            }
			// Compares arrays by reference. A different array with the same bytes counts as a
			// change, and the reference's array is then shared rather than copied.
			if (imageData != reference.ImageData)
			{
				imageData = reference.ImageData;
				changeDetected = true;
			}
			if (active != reference.Active)
			{
				active = reference.Active;
				changeDetected = true;
			}
			if (locked != reference.Locked)
			{
				locked = reference.Locked;
				changeDetected = true;
			}
			if (groupMode != reference.GroupMode)
			{
				groupMode = reference.GroupMode;
				changeDetected = true;
			}
			if (scenarioType != reference.ScenarioType)
			{
				scenarioType = reference.ScenarioType;
				changeDetected = true;
			}
			if (sharingEnabled != reference.SharingEnabled)
			{
				sharingEnabled = reference.SharingEnabled;
				changeDetected = true;
			}
			if (duration != reference.Duration)
			{
				duration = reference.Duration;
				changeDetected = true;
			}
			if (lastModifiedTime != reference.lastModifiedTime)
			{
				lastModifiedTime = reference.lastModifiedTime;
				changeDetected = true;
			}
			if (source != reference.source)
			{
				source = reference.source;
				changeDetected = true;
			}
            if (scenariouniqueid != reference.scenariouniqueid)
            {
                scenariouniqueid = reference.scenariouniqueid;
                changeDetected = true;
            }
            if (versionuniqueid != reference.versionuniqueid)
            {
                versionuniqueid = reference.versionuniqueid;
                changeDetected = true;
            }

            // Compares the JSON content, not the instance, and then stores a separate copy. Two
            // null values count as equal.
            if (!JToken.DeepEquals(_customData, reference._customData))
            {
                _customData = reference._customData != null ? new JObject(reference._customData) : null;
                changeDetected = true;
            }

            return changeDetected;
		}

		// Goes through the copy constructor. The clone gets its own features, script, settings and
		// custom data, shares the image byte array, has a null key and has no OnChange
		// subscribers.
		public object Clone()
		{
			return new ScenarioDetails(this);
		}

		#region Serialization

		/// <summary>
		/// The deserialization constructor of the scenario details.
		/// </summary>
		protected ScenarioDetails(SerializationInfo original_info, StreamingContext context)
		{
            // The wrapper returned by Versioning supplies the overloads that take a fallback
            // value. Keys read with a fallback can be absent from older data, while keys read
            // without one have no default given here.
            var info = Versioning.GetDeserializer(original_info, context, typeof (ScenarioDetails));

            id = info.GetInt32("ScenarioDetails_id");
            name = info.GetString("ScenarioDetails_name");
            category = info.GetString("ScenarioDetails_category");
            frameworkId = info.GetString("ScenarioDetails_frameworkId", DEFAULT_FRAMEWORK_ID);
            versionNumber = info.GetInt32("ScenarioDetails_versionNumber");
            versionSynopsis = info.GetString("ScenarioDetails_versionSynopsis");
            versionDate = (DateTime) info.GetValue("ScenarioDetails_versionDate", typeof (DateTime));
            latestVersion = info.GetInt32("ScenarioDetails_latestVersion");
            creator = info.GetString("ScenarioDetails_creator");
            dateCreated = (DateTime) info.GetValue("ScenarioDetails_created", typeof (DateTime));
            description = info.GetString("ScenarioDetails_description");
            exerciseObjectives = info.GetString("ScenarioDetails_exerciseObjectives");
            exerciseAim = info.GetString("ScenarioDetails_exerciseAim");
            exerciseScope = info.GetString("ScenarioDetails_exerciseScope");
            hiddenDescription = info.GetString("ScenarioDetails_hiddenDescription");
            startTime = (DateTime) info.GetValue("ScenarioDetails_startTime", typeof (DateTime));
            features = (ScenarioFeatures) info.GetValue("ScenarioDetails_features", typeof (ScenarioFeatures), new ScenarioFeatures());
            // Has no fallback and may come back null. The Script getter copes with that by
            // creating an empty script.
            startupScript = (ISimulationScript) info.GetValue("ScenarioDetails_startupScript", typeof (ISimulationScript));
            imageData = (byte[]) info.GetValue("ScenarioDetails_imageData", typeof (byte[]));
            active = info.GetBoolean("ScenarioDetails_active");
            locked = info.GetBoolean("ScenarioDetails_locked");
            groupMode = info.GetBoolean("ScenarioDetails_groupMode");
            scenarioType = (ScenarioType) info.GetValue("ScenarioDetails_scenarioType", typeof (ScenarioType), ScenarioType.RealTimeFunctionalExercise);
            playerSettings = (PlayerSettings) info.GetValue("ScenarioDetails_playerSettings", typeof (PlayerSettings), new PlayerSettings());

            // Subscribes straight away so that changes to the deserialized settings raise
            // PlayerSettings events.
            subscribePlayerSettings(playerSettings);

            sharingEnabled = info.GetBoolean("ScenarioDetails_sharingEnabled", false);
            duration = info.GetValue("ScenarioDetails_duration", TimeSpan.Zero);
            lastModifiedTime = info.GetDateTime("ScenarioDetails_lastModifiedTime", DateTime.MinValue);
            source = info.GetValue("ScenarioDetails_source", ScenarioSourceType.User);
            // Missing unique ids become Guid.Empty here, unlike the constructors, which generate
            // new ids.
            scenariouniqueid = info.GetValue("ScenarioDetails_scenariouniqueid", Guid.Empty);
            versionuniqueid = info.GetValue<Guid>("ScenarioDetails_versionuniqueid", Guid.Empty);

            // Custom data is stored as a JSON string. A missing or null value becomes an empty
            // JObject, so a deserialized object always has custom data. JObject.Parse throws if
            // the text is not a valid JSON object.
            var customDataStr = info.GetString("ScenarioDetails_customData", null);
            _customData = customDataStr != null ? JObject.Parse(customDataStr) : new JObject();
        }

        /// <summary>
		/// Serializes the scenario details.
		/// </summary>
        public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            // Key names must match those read by the deserialization constructor. The key field is
            // not written, and null custom data is written as null, which reads back as an empty
            // object.
            var info = Versioning.GetSerializer(original_info, context, typeof (ScenarioDetails));

            info.AddValue("ScenarioDetails_id", id);
            info.AddValue("ScenarioDetails_name", name);
            info.AddValue("ScenarioDetails_category", category);
            info.AddValue("ScenarioDetails_frameworkId", frameworkId);
            info.AddValue("ScenarioDetails_versionNumber", versionNumber);
            info.AddValue("ScenarioDetails_versionSynopsis", versionSynopsis);
            info.AddValue("ScenarioDetails_versionDate", versionDate);
            info.AddValue("ScenarioDetails_latestVersion", latestVersion);
            info.AddValue("ScenarioDetails_creator", creator);
            info.AddValue("ScenarioDetails_created", dateCreated);
            info.AddValue("ScenarioDetails_description", description);
            info.AddValue("ScenarioDetails_exerciseObjectives", exerciseObjectives);
            info.AddValue("ScenarioDetails_exerciseAim", exerciseAim);
            info.AddValue("ScenarioDetails_exerciseScope", exerciseScope);
            info.AddValue("ScenarioDetails_hiddenDescription", hiddenDescription);
            info.AddValue("ScenarioDetails_startTime", startTime);
            info.AddValue("ScenarioDetails_features", features);
            info.AddValue("ScenarioDetails_startupScript", startupScript);
            info.AddValue("ScenarioDetails_imageData", imageData);
            info.AddValue("ScenarioDetails_active", active);
            info.AddValue("ScenarioDetails_locked", locked);
            info.AddValue("ScenarioDetails_groupMode", groupMode);
            info.AddValue("ScenarioDetails_scenarioType", scenarioType);
            info.AddValue("ScenarioDetails_playerSettings", playerSettings);
            info.AddValue("ScenarioDetails_sharingEnabled", sharingEnabled);
            info.AddValue("ScenarioDetails_duration", duration);
            info.AddValue("ScenarioDetails_lastModifiedTime", lastModifiedTime);
            info.AddValue("ScenarioDetails_source", source);
            info.AddValue("ScenarioDetails_scenariouniqueid", scenariouniqueid);
            info.AddValue("ScenarioDetails_versionuniqueid", versionuniqueid);
            info.AddValue("ScenarioDetails_customData", _customData?.ToString());
        }


		/// <summary>
		/// Run any migrations this detail object might need.
		/// </summary>
		public void OnDeserialization(object sender)
		{
			applyMigrations();
		}

		/// <summary>
		/// Runs the migrations of this detail object.
		/// </summary>
		private void applyMigrations()
		{
			// Currently runs a single migration. Any migration added here must also be safe to run
			// again, because ApplyMigrations can call this a second time.
			migration201607070000_populateRoleColorsIfMissing();
		}

		/// <summary>
		/// Populates "empty" Role color values.
		/// </summary>
		private void migration201607070000_populateRoleColorsIfMissing()
		{
			if (features != null &&
				features.RolesInvolved != null && features.RolesInvolved.Any())
			{
				if (features.RolesInvolved.First().RoleColorArgb != RoleSummary.DEFAULT_ROLE_COLOR)
				{
					return;
				}

				var sortedRoles = this.features.RolesInvolved.GetAlphabeticallySortedHierarchy().ToList();
				var usedColors = new List<long>();
				foreach (var role in sortedRoles)
				{
					var freeColor = ColorAllocator.GetUnusedColorArgb(usedColors);
					role.RoleColorArgb = freeColor;
					usedColors.Add(freeColor);
				}
			}
		}
		#endregion Serialization

		// ScenarioKey is computed from id, so it changes with this property. Key is not rebuilt
		// here.
		public int		    Id
		{
			get { return id; }
			set
			{
				if (id != value)
				{
					id = value;
					fireChange();
				}
			}
		}
		public string		Name
		{
			get { return name; }
			set
			{
				if (name != value)
				{
					name = value;
					fireChange();
				}
			}
		}
		// The getter has a side effect: it writes DEFAULT_CATEGORY into a null or empty field
		// without raising OnChange. FrameworkId works the same way.
		public string		Category
		{
			get
			{
				if (string.IsNullOrEmpty(category))
				{
					category = DEFAULT_CATEGORY;
				}
				return category;
			}
			set
			{
				if (category != value)
				{
					category = value;
					fireChange();
				}
			}
		}
        public string FrameworkId
        {
            get
            {
                if (string.IsNullOrEmpty(frameworkId))
                {
                    frameworkId = DEFAULT_FRAMEWORK_ID;
                }
                return frameworkId;
            }
            set
            {
                if (frameworkId != value)
                {
                    frameworkId = value;
                    fireChange();
                }
            }
        }
		// The getter builds a new ScenarioKey from id and versionNumber on each read. The setter
		// updates both fields, rebuilds Key (which re-parents the child keys) and raises one Core
		// event. If neither part differs, Key is not rebuilt even if it is null.
		public ScenarioKey	ScenarioKey
		{
			get { return new ScenarioKey(id, versionNumber); }
			set
			{
				if ((id != value.ScenarioId) || (versionNumber != value.VersionNumber))
				{
					id = value.ScenarioId;
					versionNumber = value.VersionNumber;
					Key = ScenarioElementKey.CreateScenarioKey(value);
					fireChange();
				}
			}
		}
		// The setter neither compares the new value nor raises OnChange. It re-parents the key of
		// every feature and every startup-script effect under the new key through
		// CopyWithNewParent. The cast requires the startup script to be a SimulationScript; any
		// other ISimulationScript fails the cast.
		public ScenarioElementKey	Key
		{
			get { return key; }
			set
			{
				key = value;
				if (features != null)
				{
					foreach (var feature in features)
					{
						feature.Key = ScenarioElementKey.CopyWithNewParent(key, feature.Key);
					}
				}
				if (startupScript != null)
				{
					foreach (var simEffect in (SimulationScript)startupScript)
					{
						simEffect.Key = ScenarioElementKey.CopyWithNewParent(key, simEffect.Key);
					}
				}
			}
		}
		public int		    VersionNumber
		{
			get { return versionNumber; }
			set
			{
				if (versionNumber != value)
				{
					versionNumber = value;
					fireChange();
				}
			}
		}
		public string		VersionSynopsis
		{
			get { return versionSynopsis; }
			set
			{
				if (versionSynopsis != value)
				{
					versionSynopsis = value;
					fireChange();
				}
			}
		}
		public DateTime		VersionDate
		{
			get { return versionDate; }
			set
			{
				if (versionDate != value)
				{
					versionDate = value;
					fireChange();
				}
			}
		}
		public int			LatestVersion
		{
			get { return latestVersion; }
			set
			{
				if (latestVersion != value)
				{
					latestVersion = value;
					fireChange();
				}
			}
		}
		// True only when the two numbers match. For example, version 2 with latest version 3 gives
		// false.
		public bool			IsLatestRevision
		{
			get { return (latestVersion == versionNumber); }
		}
		public string		Creator
		{
			get { return creator; }
			set
			{
				if (creator != value)
				{
					creator = value;
					fireChange();
				}
			}
		}
		public DateTime		DateCreated
		{
			get { return dateCreated; }
			set
			{
				if (dateCreated != value)
				{
					dateCreated = value;
					fireChange();
				}
			}
		}
		public string		Description
		{
			get { return description; }
			set
			{
				if (description != value)
				{
					description = value;
					fireChange();
				}
			}
		}
        // Read-only, yet the field is still copied, serialized and deserialized.
        [Obsolete("Scenario objectives are no longer stored in this plain text property. They are stored in the ObjectivesV1ScenarioData object, which is contained in the ScenarioDetails.CustomData JObject.")]
		public string ExerciseObjectives => exerciseObjectives;
        public string ExerciseAim
        {
            get { return exerciseAim; }
            set
            {
                if (exerciseAim != value)
                {
                    exerciseAim = value;
                    fireChange();
                }
            }
        }
        public string ExerciseScope
        {
            get { return exerciseScope; }
            set
            {
                if (exerciseScope != value)
                {
                    exerciseScope = value;
                    fireChange();
                }
            }
        }
		public string		HiddenDescription
		{
			get { return hiddenDescription; }
			set
			{
				if (hiddenDescription != value)
				{
					hiddenDescription = value;
					fireChange();
				}
			}
		}
		public DateTime     StartTime
		{
			get { return startTime; }
			set
			{
				if (startTime != value)
				{
					startTime = value;
					fireChange();
				}
			}
		}

		// Compares by reference, so assigning the same instance after changing it raises no event.
		// Keys of the new features are not re-parented here, and the event type is Features rather
		// than Core.
		public virtual ScenarioFeatures Features
		{
			get { return features; }
			set
			{
				if (!ReferenceEquals(this.features, value))
				{
					this.features = value;
					fireChange(ScenarioDetailsChangeType.Features);
				}
			}
		}
		// The getter never returns null: it stores and returns a new empty SimulationScript,
		// without raising an event. The setter compares by reference and raises StartupScript.
		public ISimulationScript Script
		{
			get
			{
				if (this.startupScript == null)
				{
					this.startupScript = new SimulationScript();
				}
				return this.startupScript;
			}
			set
			{
				if (!ReferenceEquals(this.startupScript, value))
				{
					this.startupScript = value;
					fireChange(ScenarioDetailsChangeType.StartupScript);
				}
			}
		}
		// Compares by reference, so bytes changed inside the current array raise no event.
		public byte[]		    ImageData
		{
			get { return imageData; }
			set
			{
				if (imageData != value)
				{
					imageData = value;
					fireChange();
				}
			}
		}
		public bool			Active
		{
			get { return active; }
			set
			{
				if (active != value)
				{
					active = value;
					fireChange();
				}
			}
		}
		public bool			Locked
		{
			get { return locked; }
			set
			{
				if (locked != value)
				{
					locked = value;
					fireChange();
				}
			}
		}
		public bool			GroupMode
		{
			get { return groupMode; }
			set
			{
				if (groupMode != value)
				{
					groupMode = value;
					fireChange();
				}
			}
		}
		public ScenarioType	ScenarioType
		{
			get { return scenarioType; }
			set
			{
				if (scenarioType != value)
				{
					scenarioType = value;
					fireChange();
				}
			}
		}
		public TimeSpan Duration
		{
			get { return duration; }
			set
			{
				if (duration != value)
				{
					duration = value;
					fireChange();
				}
			}
		}

        // Uses PlayerSettings.Equals, so a different instance that compares equal is ignored and
        // the old instance stays subscribed. The old settings are unsubscribed before the field is
        // replaced, so their later changes no longer reach OnChange. Null is accepted, and null
        // values are skipped when subscribing.
        public PlayerSettings PlayerSettings
        {
            get { return playerSettings; }
            set
            {
                if (!Equals(playerSettings, value))
                {
                    unsubscribePlayerSettings(playerSettings);
                    playerSettings = value;
                    subscribePlayerSettings(playerSettings);
                    fireChange(ScenarioDetailsChangeType.PlayerSettings);
                }
            }
        }

		public bool	SharingEnabled
		{
			get { return sharingEnabled; }
			set
			{
				if (sharingEnabled != value)
				{
					sharingEnabled = value;
					fireChange();
				}
			}
		}
		public DateTime LastModifiedTime
		{
			get	{ return lastModifiedTime;}
			set
			{
				if (lastModifiedTime != value)
				{
					lastModifiedTime = value;
					fireChange();
				}
			}

		}
		public ScenarioSourceType Source
		{
			get { return source; }
			set
			{
				if (source != value)
				{
					source = value;
					fireChange();
				}
			}
		}
		
		public Guid ScenarioUniqueId
		{
			get { return scenariouniqueid; }
			set
			{
				if (scenariouniqueid != value)
				{
					scenariouniqueid = value;
					fireChange();
				}
			}
		}
        public Guid VersionUniqueId
        {
            get { return versionuniqueid; }
            set
            {
                if (versionuniqueid != value)
                {
                    versionuniqueid = value;
                    fireChange();
                }
            }
        }

		// Returns the live JObject. Edits made by callers change this object directly and raise no
		// OnChange. When the field is null, Devel.DebuggerBreak is called and null is still
		// returned.
		public JObject CustomData
		{
			get
			{
				if (_customData == null)
				{
					Devel.DebuggerBreak();
				}

				return _customData;
			}
		}

        // An empty or whitespace-only search matches everything. Otherwise commas become spaces,
        // the text is split on single spaces, and every piece must match (AND). Each piece is
        // searched in the id, category, name, description and scenario type run together with no
        // separator. For example, id 12 and category "General" give text starting "12General".
        // Consecutive separators produce empty pieces, which are passed on to the match like any
        // other.
        public bool PassesFilter(string searchText)
		{
            if (string.IsNullOrEmpty(searchText) || (searchText.Trim() == ""))
            {
                return true;
            }
            searchText = searchText.Replace(',', ' ').Trim(); // replace commas with spaces

            var splitSearchText = searchText.Split(new[] { ' ' });
            foreach (var searchPhrase in splitSearchText)
            {
                if (!Utilities.IsSearchMatched(string.Format("{0}{1}{2}{3}{4}",
                                                    id, category, name, description, scenarioType.ToString()),
                                                    searchPhrase))
                {
                    return false;
                }
            }
            return true;
		}

		// With id 7, active and locked, the prefix reads "Scenario(7, AL): " followed by the name.
		// The "originally created" part appears only when dateCreated differs from versionDate.
		public override string ToString()
		{
			return string.Format("Scenario({1}{2}{3}{4}{5}): {6}{0}Category {7}{0}Version {8} ({9}) created {10}{11} by {12}{0}Description: {13}{0}Hidden: {14}{0}Starts: {15}{0}{16}{17}",
				Environment.NewLine,
				id,
				(active || locked || groupMode) ? ", " : "",
				(active ? "A" : ""),
				(locked ? "L" : ""),
				(groupMode ? "G" : ""),
				name, category, versionNumber, versionSynopsis, versionDate,
				(dateCreated != versionDate) ? string.Format(", originally created {0}", dateCreated) : "",
				creator, description, hiddenDescription,
				startTime, features, startupScript);
		}

		// Compares field by field, using the sub-objects' own Equals and JToken.DeepEquals for
		// custom data. The image arrays are compared by reference. Id, frameworkId, the three
		// exercise text fields and the key are not compared.
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			var reference = obj as ScenarioDetails;

			if (reference == null)
			{
				// the source object can't be cast to a details object type for comparison
				return false;
			}

			if (!Equals(name, reference.name))
			{
				return false;
			}
			if (!Equals(category, reference.category))
			{
				return false;
			}
			if (versionNumber != reference.versionNumber)
			{
				return false;
			}
			if (!Equals(versionSynopsis, reference.versionSynopsis))
			{
				return false;
			}
			if (!Equals(versionDate, reference.versionDate))
			{
				return false;
			}
			if (latestVersion != reference.latestVersion)
			{
				return false;
			}
			if (!Equals(creator, reference.creator))
			{
				return false;
			}
			if (!Equals(dateCreated, reference.dateCreated))
			{
				return false;
			}
			if (!Equals(description, reference.description))
			{
				return false;
			}
			if (!Equals(hiddenDescription, reference.hiddenDescription))
			{
				return false;
			}
            if (!Equals(startTime, reference.startTime))
            {
                return false;
            }
			if (!Equals(features, reference.features))
			{
				return false;
			}
			if (!Equals(startupScript, reference.startupScript))
			{
				return false;
			}
			if (!Equals(imageData, reference.imageData))
			{
				return false;
			}
			if (!Equals(active, reference.active))
			{
				return false;
			}
			if (!Equals(locked, reference.locked))
			{
				return false;
			}
			if (!Equals(groupMode, reference.groupMode))
			{
				return false;
			}

			if (!Equals(scenarioType, reference.scenarioType))
			{
				return false;
			}
            if (!Equals(playerSettings, reference.playerSettings))
            {
                return false;
            }

			if (!Equals(sharingEnabled, reference.sharingEnabled))
			{
				return false;
			}

			if (!Equals(duration, reference.duration))
			{
				return false;
			}

			if (!Equals(lastModifiedTime, reference.lastModifiedTime))
			{
				return false;
			}
			if (!Equals(source, reference.source))
			{
				return false;
			}
			
			if (!Equals(scenariouniqueid, reference.scenariouniqueid))
			{
				return false;
			}
            if (!Equals(versionuniqueid, reference.versionuniqueid))
            {
                return false;
            }

            if (!JToken.DeepEquals(_customData, reference._customData))
            {
                return false;
            }

			// equal!
			return true;
		}

		// Needs a non-null name. Objects that Equals reports as equal share the same name and
		// version number, so they also get the same hash. For example, version 2 adds 58 to the
		// name's hash.
		public override int GetHashCode()
		{
			return name.GetHashCode() + 29 * versionNumber;
		}

        // Null is ignored. Each call adds the handler once more, so calling this twice for one
        // instance would raise each change twice.
        private void subscribePlayerSettings(PlayerSettings settings)
        {
            if (settings != null)
            {
                settings.OnChange += settings_OnChange;
            }
        }

        private void unsubscribePlayerSettings(PlayerSettings settings)
        {
            if (settings != null)
            {
                settings.OnChange -= settings_OnChange;
            }
        }

        // Any change inside the player settings is reported to subscribers here as a
        // PlayerSettings change.
        private void settings_OnChange(EventArgs obj)
        {
            fireChange(ScenarioDetailsChangeType.PlayerSettings);
        }

        // Shorthand used by the plain property setters, which all report Core.
        private void fireChange()
        {
            fireChange(ScenarioDetailsChangeType.Core);
        }
        // Runs the handlers on the calling thread before the setter returns. With no subscribers
        // nothing happens.
        private void fireChange(ScenarioDetailsChangeType changeType)
        {
            if (OnChange != null)
            {
                OnChange(changeType);
            }
        }

		// The key is optional, but startupScript and features are used without a null check, so
		// both must already be set. For example, after the parameterless constructor both stay
		// null until they are assigned.
		public void ApplyGuidSubstitution(GuidSubstitutor guidSubstitutor)
		{
			if (key != null)
			{
				key.ApplyGuidSubstitution(guidSubstitutor);
			}
			startupScript.ApplyGuidSubstitution(guidSubstitutor);
			features.ApplyGuidSubstitution(guidSubstitutor);
		}
		// Like ApplyGuidSubstitution, this expects startupScript and features to be non-null.
		public void ApplyContentIdSubstitution(ContentIdSubstitutor contentIdSubstitutor)
		{
			startupScript.ApplyContentIdSubstitution(contentIdSubstitutor);
			features.ApplyContentIdSubstitution(contentIdSubstitutor);
		}

		/// <summary>
		/// Applies any migrations to the data held within this object.
		/// </summary>
		public void ApplyMigrations()
		{
			// Lets callers run the same migration outside deserialization. A second run changes
			// nothing once the first role has a non-default colour.
			applyMigrations();
		}
	}
}

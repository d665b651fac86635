/*
 * Holds a set of player settings as fifteen private fields. Each field is exposed through a
 * property whose setter raises OnChange only when the stored value actually changes. The class
 * uses .NET custom serialization: GetObjectData writes each field under a fixed string key, and
 * the protected constructor reads the same keys back through a Versioning wrapper, with a per-key
 * fallback when a key is absent. Equals, Clone and CopySettingsFrom each walk the full field list,
 * and CopySettingsFrom raises at most one notification per call.
 */
using System;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// This class holds the settings for the program.
    /// </summary>
    [Serializable]
    public class PlayerSettings : System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// Declared as const, so the value is copied into any compiled code that reads it; callers
        /// in other assemblies only pick up a new value after they are rebuilt.
        /// </summary>
        public const int DEFAULT_FINAL_NOTES_DURATION_IN_SEC = 120;
        public const bool DEFAULT_ANNOUNCE_TIME_DURING_TIMEWARP = true; 
        public const ScenarioObjectivesReminderType DEFAULT_SCENARIO_OBJECTIVES_REMINDER_TYPE = ScenarioObjectivesReminderType.None;
        public const bool DEFAULT_TABLETOP_SHOW_AIM_OBJECTIVES_SCOPE = true;
        /// <summary>
        /// The parameterless constructor uses this as the starting intro-period duration, and the
        /// deserialization constructor uses it as the fallback when the stream has no intro-period
        /// key.
        /// </summary>
        public const int DEFAULT_TABLETOP_INTRO_PERIOD_DURATION = 180;
        
        private int tabletopIntroPeriodDuration;
        private bool tabletopAlwaysRecordAudio;
        private bool tabletopIncludeAimInjects;
        private bool tabletopIncludeObjectivesInjects;
        private bool tabletopIncludeScopeInjects;
        private bool autoshowFirstDiscussionPoint;
        /// <summary>
        /// The initializer runs before the body of either constructor. The parameterless
        /// constructor leaves it in place, while the deserialization constructor overwrites it with
        /// the stored value or the same default.
        /// </summary>
        private int finalNotesDuration = DEFAULT_FINAL_NOTES_DURATION_IN_SEC;
        private bool soloFacilitatorControlAvailable;
        /// <summary>
        /// Initialized to true here, and the parameterless constructor body does not reassign it,
        /// so new instances keep true.
        /// </summary>
        private bool announceTimeDuringTimewarp = DEFAULT_ANNOUNCE_TIME_DURING_TIMEWARP; 
        private ScenarioObjectivesReminderType scenarioObjectivesReminderType;
        private bool tabletopHideScenarioTitle;
        private bool tabletopHideElapsedTime;
        private bool tabletopHideScenarioTime;
        private bool functionalDisplayTimewarpsForFastForward;
        private bool tabletopAllowParticipantsToAddWhiteboards;

        /// <summary>
        /// fireChanged raises this with a null argument, so handlers must not dereference the
        /// EventArgs. They also get no indication of which setting changed and have to re-read the
        /// properties they care about.
        /// </summary>
        public event Action<EventArgs> OnChange;

        /// <summary>
        /// Sets every field to its default except finalNotesDuration and
        /// announceTimeDuringTimewarp, which keep their values from the field initializers. No
        /// event is raised during construction.
        /// </summary>
        public PlayerSettings()
        {
            tabletopIntroPeriodDuration = DEFAULT_TABLETOP_INTRO_PERIOD_DURATION;
            tabletopAlwaysRecordAudio = false;
            tabletopAllowParticipantsToAddWhiteboards = true;
            tabletopIncludeAimInjects = true;
            tabletopIncludeObjectivesInjects = true;
            tabletopIncludeScopeInjects = true;
            autoshowFirstDiscussionPoint = true;
            soloFacilitatorControlAvailable = false;
            scenarioObjectivesReminderType = ScenarioObjectivesReminderType.None;
            tabletopHideScenarioTitle = false;
            tabletopHideElapsedTime = false;
            tabletopHideScenarioTime = false;
            functionalDisplayTimewarpsForFastForward = false;

        }

        //This is the legacy constructor that will handle de-serialization
        protected PlayerSettings(System.Runtime.Serialization.SerializationInfo original_info, System.Runtime.Serialization.StreamingContext context)
        {
            // Every read below goes through the object returned by Versioning.GetDeserializer
            // rather than original_info. Each read passes a fallback as its last argument, so a
            // stream written without a given key still loads with that fallback.
            var info = Versioning.GetDeserializer(original_info, context, typeof(PlayerSettings));
            this.tabletopIntroPeriodDuration = info.GetInt32("PlayerSettings_tabletopIntroPeriodDuration", DEFAULT_TABLETOP_INTRO_PERIOD_DURATION);

            //If any new fields are added, they need to be added into GetObjectData
            this.tabletopAlwaysRecordAudio = info.GetBoolean("PlayerSettings_tabletopAlwaysRecordAudio", true);
            this.tabletopIncludeAimInjects = info.GetBoolean("PlayerSettings_tabletopIncludeAimInjects", true);
            this.tabletopIncludeObjectivesInjects = info.GetBoolean("PlayerSettings_tabletopIncludeObjectivesInjects", true);
            // The scope flag is read from the key "PlayerSettings_tabletopIncludeScopeAimInjects",
            // which differs from the field name. It must stay identical to the key written in
            // GetObjectData, or stored values are passed over and the fallback true is used.
            this.tabletopIncludeScopeInjects = info.GetBoolean("PlayerSettings_tabletopIncludeScopeAimInjects", true);
            this.autoshowFirstDiscussionPoint = info.GetBoolean("PlayerSettings_autoshowFirstDiscussionPoint", true);
            this.finalNotesDuration = info.GetInt32("PlayerSettings_finalNotesDuration", DEFAULT_FINAL_NOTES_DURATION_IN_SEC);
            this.soloFacilitatorControlAvailable = info.GetBoolean("PlayerSettings_soloFacilitatorControlAvailable", false);
            // GetValue returns object, so the result is cast back to the enum; the fallback None
            // is the same value the parameterless constructor assigns.
            this.scenarioObjectivesReminderType = (ScenarioObjectivesReminderType)info.GetValue("PlayerSettings_scenarioObjectivesReminderType", typeof(ScenarioObjectivesReminderType), ScenarioObjectivesReminderType.None);
            // This key string is matched character for character against the one written in
            // GetObjectData. Renaming it on one side alone makes saved values fall back to true.
            this.announceTimeDuringTimewarp = info.GetBoolean("PlayerSettings_announceTimeDuringTimewap", true);

            this.tabletopHideScenarioTitle = info.GetBoolean("PlayerSettings_tabletopHideScenarioTitle", false);
            this.tabletopHideElapsedTime = info.GetBoolean("PlayerSettings_tabletopHideElapsedTime", false);
            this.tabletopHideScenarioTime = info.GetBoolean("PlayerSettings_tabletopHideScenarioTime", false);
            // When its key is absent this flag falls back to true, as do tabletopAlwaysRecordAudio
            // and the whiteboard flag below.
            this.functionalDisplayTimewarpsForFastForward = info.GetBoolean("PlayerSettings_functionalDisplayTimewarpsForFastForward", true);

            this.tabletopAllowParticipantsToAddWhiteboards = info.GetBoolean("PlayerSettings_tabletopAllowParticipantsToAddWhiteboards", true);
        }

        /// <summary>
        /// Writes every field through the wrapper from Versioning.GetSerializer, under the keys the
        /// deserialization constructor reads. Because it is virtual, a derived class can override
        /// it, and an override has to call this version for these values to be written. Adding a
        /// setting means touching this method, both constructors, Equals, Clone and
        /// CopySettingsFrom together.
        /// </summary>
        public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo original_info, System.Runtime.Serialization.StreamingContext context)
        {
            var info = Versioning.GetSerializer(original_info, context, typeof(PlayerSettings));
            info.AddValue("PlayerSettings_tabletopIntroPeriodDuration", this.tabletopIntroPeriodDuration);

            info.AddValue("PlayerSettings_tabletopAlwaysRecordAudio", this.tabletopAlwaysRecordAudio);
            info.AddValue("PlayerSettings_tabletopIncludeAimInjects", this.tabletopIncludeAimInjects);
            info.AddValue("PlayerSettings_tabletopIncludeObjectivesInjects", this.tabletopIncludeObjectivesInjects);
            info.AddValue("PlayerSettings_tabletopIncludeScopeAimInjects", this.tabletopIncludeScopeInjects);
            info.AddValue("PlayerSettings_autoshowFirstDiscussionPoint", this.autoshowFirstDiscussionPoint);
            info.AddValue("PlayerSettings_finalNotesDuration", this.finalNotesDuration);
            info.AddValue("PlayerSettings_soloFacilitatorControlAvailable", this.soloFacilitatorControlAvailable);
            // The enum value is stored here as an object and read back with GetValue and a cast in
            // the deserialization constructor.
            info.AddValue("PlayerSettings_scenarioObjectivesReminderType", this.scenarioObjectivesReminderType);
            info.AddValue("PlayerSettings_announceTimeDuringTimewap", this.announceTimeDuringTimewarp);

            info.AddValue("PlayerSettings_tabletopHideScenarioTitle", this.tabletopHideScenarioTitle);
            info.AddValue("PlayerSettings_tabletopHideElapsedTime", this.tabletopHideElapsedTime);
            info.AddValue("PlayerSettings_tabletopHideScenarioTime", this.tabletopHideScenarioTime);
            info.AddValue("PlayerSettings_functionalDisplayTimewarpsForFastForward", this.functionalDisplayTimewarpsForFastForward);
            info.AddValue("PlayerSettings_tabletopAllowParticipantsToAddWhiteboards", this.tabletopAllowParticipantsToAddWhiteboards);
        }

        /// <summary>
        /// Every settable property follows the same pattern: compare, store, then notify, so
        /// assigning the current value raises no event. Values are stored as given with no range
        /// check, so zero or negative durations pass through unchanged.
        /// </summary>
        public int TabletopIntroPeriodDuration
        {
            get { return tabletopIntroPeriodDuration; }
            set 
            {
                if (tabletopIntroPeriodDuration != value)
                {
                    tabletopIntroPeriodDuration = value;
                    fireChanged();
                };
            }
        }
        
        public bool TabletopAlwaysRecordAudio
        {
            get { return tabletopAlwaysRecordAudio; }
            set 
            {
                if (tabletopAlwaysRecordAudio != value)
                {
                    tabletopAlwaysRecordAudio = value;
                    fireChanged();
                }
            }
        }
        public bool TabletopIncludeAimInjects
        {
            get { return tabletopIncludeAimInjects; }
            set 
            {
                if (tabletopIncludeAimInjects != value)
                {
                    tabletopIncludeAimInjects = value;
                    fireChanged();
                }
            }
        }
        public bool TabletopIncludeObjectivesInjects
        {
            get { return tabletopIncludeObjectivesInjects; }
            set 
            {
                if (tabletopIncludeObjectivesInjects != value)
                {
                    tabletopIncludeObjectivesInjects = value;
                    fireChanged();
                }
            }
        }
        public bool TabletopIncludeScopeInjects
        {
            get { return tabletopIncludeScopeInjects; }
            set 
            {
                if (tabletopIncludeScopeInjects != value)
                {
                    tabletopIncludeScopeInjects = value;
                    fireChanged();
                }
            }
        }
        public bool AutoshowFirstDiscussionPoint
        {
            get { return autoshowFirstDiscussionPoint; }
            set 
            {
                if (autoshowFirstDiscussionPoint != value)
                {
                    autoshowFirstDiscussionPoint = value;
                    fireChanged();
                }
            }
        }
        /// <summary>
        /// Example: with the default 120 stored, setting 120 raises nothing, while setting 90
        /// stores 90 and raises OnChange once.
        /// </summary>
        public int FinalNotesDuration
        {
            get { return finalNotesDuration; }
            set 
            {
                if (finalNotesDuration != value)
                {
                    finalNotesDuration = value;
                    fireChanged();
                }
            }
        }


        public bool SoloFacilitatorControlAvailable
        {
            get { return soloFacilitatorControlAvailable; }
            set 
            {   if (soloFacilitatorControlAvailable != value)
                {
                    soloFacilitatorControlAvailable = value;
                    fireChanged();
                }
            }
        }

        /// <summary>
        /// The property has the same name as its enum type. C# resolves that name to the type or
        /// the property by context, as in the typeof call in the deserialization constructor.
        /// </summary>
        public ScenarioObjectivesReminderType ScenarioObjectivesReminderType
        {
            get { return scenarioObjectivesReminderType; }
            set 
            {
                if (scenarioObjectivesReminderType != value)
                {
                    scenarioObjectivesReminderType = value;
                    fireChanged();
                }
            }
        }

        public bool AnnounceTimeDuringTimewarp
        {
            get { return announceTimeDuringTimewarp; }
            set 
            {
                if (announceTimeDuringTimewarp != value)
                {
                    announceTimeDuringTimewarp = value; 
                    fireChanged();
                };
            }
        }

        /// <summary>
        /// Needed to ensure we only show intro period if we have include some materials for discussion
        /// </summary>
        public bool IsTabletopIntroPeriodRequired
        {
            // Computed from the three include flags rather than stored, so it is neither
            // serialized nor compared in Equals. It is true when at least one of the aim,
            // objectives or scope flags is set; all three false gives false. Changing any of those
            // flags fires OnChange through that flag's setter, which is the only signal for
            // listeners to re-read this value.
            get
            {
                return this.tabletopIncludeAimInjects || this.tabletopIncludeObjectivesInjects || this.tabletopIncludeScopeInjects;
            }
        }

        public bool TabletopHideScenarioTitle
        {
            get { return tabletopHideScenarioTitle; }
            set 
            {
                if (tabletopHideScenarioTitle != value)
                {
                    tabletopHideScenarioTitle = value;
                    fireChanged();
                }
            }
        }

        public bool TabletopHideElapsedTime
        {
            get { return tabletopHideElapsedTime; }
            set 
            {
                if (tabletopHideElapsedTime != value)
                {
                    tabletopHideElapsedTime = value;
                    fireChanged();
                }
            }
        }

        public bool TabletopHideScenarioTime
        {
            get { return tabletopHideScenarioTime; }
            set 
            {
                if (tabletopHideScenarioTime != value)
                {
                    tabletopHideScenarioTime = value;
                    fireChanged();
                }
            }
        }

        public bool FunctionalDisplayTimewarpsForFastForward
        {
            get { return functionalDisplayTimewarpsForFastForward; }
            set 
            {
                if (functionalDisplayTimewarpsForFastForward != value)
                {
                    functionalDisplayTimewarpsForFastForward= value;
                    fireChanged();
                }
            }
        }

        public bool TabletopAllowParticipantsToAddWhiteboards
        {
            get { return tabletopAllowParticipantsToAddWhiteboards; }
            set 
			{
				if (tabletopAllowParticipantsToAddWhiteboards != value)
				{
					tabletopAllowParticipantsToAddWhiteboards = value;
					fireChanged();
				}
			}
        }

        /// <summary>
        /// Checks for subscribers first because invoking a null delegate throws. Handlers run
        /// synchronously in subscription order before the calling setter returns.
        /// </summary>
        private void fireChanged()
        {
            if (OnChange != null)
                OnChange(null);
        }

        /// <summary>
        /// Compares all fifteen fields; null or any object that is not a PlayerSettings is unequal.
        /// OnChange subscribers are not compared, so two instances with identical values but
        /// different listeners are equal. Because of the as cast, a derived instance equals a base
        /// instance with the same field values.
        /// </summary>
        public override bool Equals(object obj)
        {
            PlayerSettings asSettings = obj as PlayerSettings;

            if (asSettings == null)
                return false;

			if (tabletopIntroPeriodDuration != asSettings.tabletopIntroPeriodDuration)
				return false;

			if (tabletopAlwaysRecordAudio != asSettings.tabletopAlwaysRecordAudio)
				return false;

			if (autoshowFirstDiscussionPoint != asSettings.autoshowFirstDiscussionPoint)
				return false;

			if (finalNotesDuration != asSettings.finalNotesDuration)
				return false;

			if (soloFacilitatorControlAvailable != asSettings.soloFacilitatorControlAvailable)
				return false;

			if (scenarioObjectivesReminderType != asSettings.scenarioObjectivesReminderType)
				return false;

			if (announceTimeDuringTimewarp != asSettings.announceTimeDuringTimewarp)
				return false;

            if (tabletopIncludeAimInjects != asSettings.tabletopIncludeAimInjects)
                return false;

            if (tabletopIncludeObjectivesInjects != asSettings.tabletopIncludeObjectivesInjects)
                return false;

            if (tabletopIncludeScopeInjects != asSettings.tabletopIncludeScopeInjects)
                return false;

            if (tabletopHideScenarioTitle != asSettings.tabletopHideScenarioTitle)
				return false;
            
            if (tabletopHideElapsedTime != asSettings.tabletopHideElapsedTime)
				return false;
            
            if (tabletopHideScenarioTime != asSettings.tabletopHideScenarioTime)
				return false;

			if (functionalDisplayTimewarpsForFastForward != asSettings.functionalDisplayTimewarpsForFastForward)
				return false;

			if (tabletopAllowParticipantsToAddWhiteboards != asSettings.tabletopAllowParticipantsToAddWhiteboards)
				return false;

			return true;
        }

        /// <summary>
        /// The object initializer runs after the parameterless constructor, so its defaults are
        /// overwritten field by field. Fields are assigned directly rather than through the
        /// properties, so no OnChange fires, and the copy starts with no subscribers. The result is
        /// a plain PlayerSettings even when called on a derived instance.
        /// </summary>
        public PlayerSettings Clone()
        {
            return new PlayerSettings()
            {
                tabletopIntroPeriodDuration = this.tabletopIntroPeriodDuration,
                tabletopAlwaysRecordAudio = this.tabletopAlwaysRecordAudio,
                tabletopIncludeAimInjects = this.tabletopIncludeAimInjects,
                tabletopIncludeObjectivesInjects = this.tabletopIncludeObjectivesInjects,
                tabletopIncludeScopeInjects = this.tabletopIncludeScopeInjects,
                autoshowFirstDiscussionPoint = this.autoshowFirstDiscussionPoint,
                finalNotesDuration = this.finalNotesDuration,
                soloFacilitatorControlAvailable = this.soloFacilitatorControlAvailable,
                scenarioObjectivesReminderType = this.scenarioObjectivesReminderType,
                announceTimeDuringTimewarp = this.announceTimeDuringTimewarp,
                tabletopHideScenarioTitle = this.tabletopHideScenarioTitle,
                tabletopHideElapsedTime = this.tabletopHideElapsedTime,
                tabletopHideScenarioTime = this.tabletopHideScenarioTime,
                functionalDisplayTimewarpsForFastForward = this.functionalDisplayTimewarpsForFastForward,
                tabletopAllowParticipantsToAddWhiteboards = this.tabletopAllowParticipantsToAddWhiteboards
            };
        }

        /// <summary>
        /// Copies every field from settings into this instance while keeping this instance's
        /// subscribers. Fields are set directly and one flag records whether anything differed. For
        /// example, a source that differs in two fields raises OnChange once, after both are
        /// stored, while an equal source raises nothing. A null argument throws
        /// NullReferenceException at the first comparison.
        /// </summary>
        public void CopySettingsFrom(PlayerSettings settings)
        {
            bool changed = false;

            if (tabletopIntroPeriodDuration != settings.tabletopIntroPeriodDuration)
            {
                tabletopIntroPeriodDuration = settings.tabletopIntroPeriodDuration;
                changed = true;
            }

            if (tabletopAlwaysRecordAudio != settings.tabletopAlwaysRecordAudio)
            {
                tabletopAlwaysRecordAudio = settings.tabletopAlwaysRecordAudio; 
                changed = true;
            }

            if (tabletopIncludeAimInjects != settings.tabletopIncludeAimInjects)
            {
                tabletopIncludeAimInjects = settings.tabletopIncludeAimInjects;
                changed = true;
            }

            if (tabletopIncludeObjectivesInjects != settings.tabletopIncludeObjectivesInjects)
            {
                tabletopIncludeObjectivesInjects = settings.tabletopIncludeObjectivesInjects;
                changed = true;
            }

            if (tabletopIncludeScopeInjects != settings.tabletopIncludeScopeInjects)
            {
                tabletopIncludeScopeInjects = settings.tabletopIncludeScopeInjects;
                changed = true;
            }

			if (autoshowFirstDiscussionPoint != settings.autoshowFirstDiscussionPoint)
			{
				autoshowFirstDiscussionPoint = settings.autoshowFirstDiscussionPoint;
				changed = true;
			}

			if (finalNotesDuration != settings.finalNotesDuration)
			{
				finalNotesDuration = settings.finalNotesDuration;
				changed = true;
			}

			if (soloFacilitatorControlAvailable != settings.soloFacilitatorControlAvailable)
			{
				soloFacilitatorControlAvailable = settings.soloFacilitatorControlAvailable;
				changed = true;
			}

			if (scenarioObjectivesReminderType != settings.scenarioObjectivesReminderType)
			{
				scenarioObjectivesReminderType = settings.scenarioObjectivesReminderType;
				changed = true;
			}

			if (announceTimeDuringTimewarp != settings.announceTimeDuringTimewarp)
			{
				announceTimeDuringTimewarp = settings.announceTimeDuringTimewarp;
				changed = true;
			}

            if (tabletopHideScenarioTitle != settings.tabletopHideScenarioTitle)
            {
                tabletopHideScenarioTitle = settings.tabletopHideScenarioTitle;
                changed = true;
            }

            if (tabletopHideElapsedTime != settings.tabletopHideElapsedTime)
            {
                tabletopHideElapsedTime = settings.tabletopHideElapsedTime;
                changed = true;
            }

            if (tabletopHideScenarioTime != settings.tabletopHideScenarioTime)
            {
                tabletopHideScenarioTime = settings.tabletopHideScenarioTime;
                changed = true;
            }

            if (functionalDisplayTimewarpsForFastForward != settings.functionalDisplayTimewarpsForFastForward) 
            {
                functionalDisplayTimewarpsForFastForward = settings.functionalDisplayTimewarpsForFastForward;
                changed = true;
            }

            if (tabletopAllowParticipantsToAddWhiteboards != settings.tabletopAllowParticipantsToAddWhiteboards)
            {
                tabletopAllowParticipantsToAddWhiteboards = settings.tabletopAllowParticipantsToAddWhiteboards;
                changed = true;
            }

            // Because the notification waits until every field is copied, handlers never see a mix
            // of old and new values.
            if (changed)
                fireChanged();
        }

    }
}

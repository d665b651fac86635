/*
 * Records a competency rating and notes for each assessable entity in one session, together with
 * the session id, scenario key and date that every stored CompetencyEntry also carries.
 * SessionCompetencies keeps entries in a Hashtable keyed by entity. Setting SessionId, ScenarioKey
 * or Date rewrites those three fields on every entry already stored, while new entries copy the
 * values current when they are added. Both classes serialize through the Versioning helpers with
 * prefixed keys, and CompetencyServiceException carries an optional scenario id through
 * serialization.
 */
using System;
using System.Runtime.Serialization;
using System.Collections;
using R3.Avalanche.Utils;


namespace R3.Avalanche.Types
{
    [Serializable()]
    public class SessionCompetencies : IGuiEditableItem, IGuiViewableItem, ISerializable
    {
        /// <summary>
        /// Maps AssessableEntity to CompetencyEntry, so lookups rely on the entity's Equals and
        /// GetHashCode; at most one entry exists per entity.
        /// </summary>
        private Hashtable competenciesPerEntity;
        private ScenarioKey scenarioKey;
        /// <summary>
        /// -1 and DateTime.MinValue are the values until SessionId and Date are assigned.
        /// </summary>
        private int sessionId = -1;
        private DateTime date = DateTime.MinValue;

        /// <summary>
        /// Restores the table as stored without calling updateEntries, so each entry keeps the
        /// session fields it was serialized with.
        /// </summary>
        protected SessionCompetencies(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(SessionCompetencies));
            sessionId = info.GetInt32("SessionCompetencies_sessionId");
            scenarioKey = (ScenarioKey) info.GetValue("SessionCompetencies_scenarioKey", typeof(ScenarioKey));
            date = (DateTime) info.GetValue("SessionCompetencies_date", typeof(DateTime));
            competenciesPerEntity = (Hashtable) info.GetValue("SessionCompetencies_competenciesPerEntity", typeof(Hashtable));
        }

        public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(SessionCompetencies));
            info.AddValue("SessionCompetencies_sessionId", sessionId);
            info.AddValue("SessionCompetencies_scenarioKey", scenarioKey);
            info.AddValue("SessionCompetencies_date", date);
            info.AddValue("SessionCompetencies_competenciesPerEntity", competenciesPerEntity);
        }

        public SessionCompetencies()
        {
            competenciesPerEntity = new Hashtable();
        }

        /// <summary>
        /// Returns the type itself, so every instance yields the same display key.
        /// </summary>
        public object GetKeyForDisplay()
        {
            return typeof (SessionCompetencies);
        }

        public void SetCompetencyForEntity(AssessableEntity entity, string competency, string notes)
        {
            assertValidEntityType(entity);

            // A null competency deletes the entity's entry instead of storing a null rating.
            if (competency == null)
            {
                competenciesPerEntity.Remove(entity);
            }
            else
            {
                // Replaces any earlier entry for the entity; the notes are stored as given,
                // including null.
                competenciesPerEntity[entity] = new CompetencyEntry(date, sessionId, scenarioKey, entity, competency, notes);
            }
        }

        public void ClearCompetencyForEntity(AssessableEntity entity)
        {
            assertValidEntityType(entity);
            competenciesPerEntity.Remove(entity);
        }

        public string GetCompetencyForEntity(AssessableEntity entity)
        {
            assertValidEntityType(entity);
            // Returns null when the entity has no entry; the as-cast assumes every value in the
            // table is a CompetencyEntry.
            return competenciesPerEntity.ContainsKey(entity) ? (competenciesPerEntity[entity] as CompetencyEntry).Competency : null;            
        }


        public string GetNotesForEntity(AssessableEntity entity)
        {
            assertValidEntityType(entity);
            return competenciesPerEntity.ContainsKey(entity) ? (competenciesPerEntity[entity] as CompetencyEntry).Notes : null;
        }

        public int SessionId
        {
            get
            {
                return sessionId;
            }
            set
            {
                sessionId = value;
                // Pushes the new id into entries already stored; entries added later pick it up
                // from the field when they are created.
                updateEntries();
            }
        }

        public ScenarioKey ScenarioKey
        {
            get
            {
                return scenarioKey;
            }
            set
            {
                scenarioKey = value;
                updateEntries();
            }
        }

        public DateTime Date
        {
            get
            {
                return date;
            }
            set
            {
                date = value;
                updateEntries();
            }
        }

        public CompetencyEntry[] Competencies
        {
            get
            {
                // Copies the values into a new array, so replacing the array's elements does not
                // change the table. The entries themselves are shared, so edits to them do change
                // it. Element order follows the Hashtable and is not defined.
                var competencies = new CompetencyEntry[competenciesPerEntity.Count];
                competenciesPerEntity.Values.CopyTo(competencies, 0);
                return competencies;
            }
            set
            {
                // Clears first, so assigning null or an empty array removes every competency.
                competenciesPerEntity.Clear();
                if (value != null)
                {
                    foreach (var competency in value)
                    {
                        // Keyed by each entry's own Entity, so a later entry for the same entity
                        // overwrites an earlier one. The entries keep their own session id,
                        // scenario key and date rather than this object's, since updateEntries is
                        // not called here, and entity types are not checked.
                        competenciesPerEntity[competency.Entity] = competency;
                    }
                }
            }
        }

        /// <summary>
        /// Runs from the three setters; with no entries it does nothing. It changes the shared
        /// entry objects, so arrays returned earlier by Competencies see the new values.
        /// </summary>
        private void updateEntries()
        {
            if (competenciesPerEntity.Count > 0)
            {
                foreach (CompetencyEntry entry in competenciesPerEntity.Values)
                {
                    entry.SessionId = sessionId;
                    entry.ScenarioKey = scenarioKey;
                    entry.Date = date;
                }
            }
        }

        /// <summary>
        /// Every per-entity public method calls this before touching the table; it reports through
        /// Devel.Assert when the entity is neither EntireGroup nor PersonInRole.
        /// </summary>
        private static void assertValidEntityType(AssessableEntity entity)
        {
            Devel.Assert(
                entity.EntityType == AssessableEntityType.EntireGroup ||
                entity.EntityType == AssessableEntityType.PersonInRole,
                "Only PersonInRole or EntireGroup entities can have competencies");
        }

    }

    /// <summary>
    /// One rating for one entity, with the session id, scenario key and date it belongs to.
    /// </summary>
    [Serializable()]
    public class CompetencyEntry : ISerializable
    {
        private DateTime date;
        private int sessionId;
        private AssessableEntity entity;
        private string competency;
        private string notes;
        private ScenarioKey scenarioKey;

        public CompetencyEntry()
        {
        }

        public CompetencyEntry(DateTime date, int sessionId, ScenarioKey scenarioKey, 
                        AssessableEntity entity, string competency, string evaluationNotes)
        {
            this.date = date;
            this.sessionId = sessionId;
            this.scenarioKey = scenarioKey;
            this.entity = entity;
            this.competency = competency;
            this.notes = evaluationNotes;
        }

        public DateTime Date
        {
            get
            {
                return date; 
            }
            set
            {
                date = value;
            }
        }

        public int SessionId
        {
            get
            {
                return sessionId; 
            }
            set
            {
                sessionId = value;
            }
        }

        public ScenarioKey ScenarioKey
        {
            get
            {
                return scenarioKey;
            }
            set
            {
                scenarioKey = value;
            }
        }

        public AssessableEntity Entity
        {
            get
            {
                return entity; 
            }
            set
            {
                entity = value;
            }
        }

        public string Competency
        {
            get
            {
                return competency; 
            }
            set
            {
                competency = value;
            }
        }

        public string Notes
        {
            get
            {
                return notes;
            }
            set
            {
                notes = value;
            }
        }

        public override string ToString()
        {
            return string.Format("{0}: {1} ({2})", entity, competency, notes);
        }


        protected CompetencyEntry(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(CompetencyEntry));
            date = (DateTime) info.GetValue("CompetencyEntry_date", typeof(DateTime));
            sessionId = info.GetInt32("CompetencyEntry_sessionID");
            // The scenario key is stored as two separate integers, id and version, and is rebuilt
            // here member by member into the scenarioKey field.
            scenarioKey.ScenarioId = info.GetInt32("CompetencyEntry_scenarioID");
            scenarioKey.VersionNumber = info.GetInt32("CompetencyEntry_scenarioVersion");
            entity = (AssessableEntity) info.GetValue("CompetencyEntry_entity", typeof(AssessableEntity));
            competency = info.GetString("CompetencyEntry_competency");
            notes = info.GetString("CompetencyEntry_notes");
        }


        /// <summary>
        /// Key names, including the capital ID in the session key, must match the deserialization
        /// constructor exactly, or reading a missing key throws when loading.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(CompetencyEntry));
            info.AddValue("CompetencyEntry_date", date);
            info.AddValue("CompetencyEntry_sessionID", sessionId);
            info.AddValue("CompetencyEntry_scenarioID", scenarioKey.ScenarioId);
            info.AddValue("CompetencyEntry_scenarioVersion", scenarioKey.VersionNumber);
            info.AddValue("CompetencyEntry_entity", entity);
            info.AddValue("CompetencyEntry_competency", competency);
            info.AddValue("CompetencyEntry_notes", notes);
        }
    }

    /// thrown when a competency service operation fails
    [global::System.Serializable]
    public class CompetencyServiceException : System.ApplicationException, ISerializable
    {
        /// <summary>
        /// -1 means no scenario id was supplied; only the constructors taking scenarioId, the
        /// setter or deserialization change it.
        /// </summary>
        int m_scenarioId = -1;

        public CompetencyServiceException()
        {
        }
        public CompetencyServiceException(string message)
            : base(message)
        {
        }

        public CompetencyServiceException(string message, int scenarioId)
            : base(message)
        {
            this.m_scenarioId = scenarioId;
        }

        public CompetencyServiceException(string message, Exception inner)
            : base(message, inner)
        {
        }

        public CompetencyServiceException(string message, int scenarioId, Exception inner)
            : base(message, inner)
        {
            this.m_scenarioId = scenarioId;
        }

        // exception needs to be serializable when used in a WCF service
        protected CompetencyServiceException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {
            // Reads back the value GetObjectData adds under the same name.
            m_scenarioId = info.GetInt32("m_scenarioId");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("m_scenarioId", m_scenarioId);
            // The scenario id is added before the base data; both end up in the same
            // SerializationInfo.
            base.GetObjectData(info, context);
        }

        public int ScenarioId
        {
            get
            {
                return this.m_scenarioId;
            }
            set
            {
                this.m_scenarioId = value;
            }
        }
    }
}

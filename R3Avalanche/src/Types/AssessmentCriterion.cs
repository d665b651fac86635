using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;
using System.Xml.Serialization;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Type for expressing assessment criteria (or what to look for in an assessment).
	/// You'll want to update the copyDetailsFrom() method if you add members, otherwise
	/// we'll wonder why some things are missing from azEdit.
	/// </summary>
	[Serializable()]
	public class AssessmentCriterion: ICloneable,ISerializable
	{
		/// <summary>
		/// Equality compares description, time range and guid only. The event id and the responses
		/// guide are not part of it; SimilarTo is the guid-free comparison that checks the event id
		/// instead.
		/// </summary>
		public override bool Equals(Object obj) 
		{
			if ((object)this == obj)
				return true;
			AssessmentCriterion other = obj as AssessmentCriterion;
			if (other == null) return false;
            // Descriptions are compared through Scenario.ImportExportStringCompare rather than ==,
            // so the same rule applies here as in SimilarTo.
            if (!Scenario.ImportExportStringCompare(description, other.description)) return false;
			if (!expectedTimeRange.Equals(other.expectedTimeRange)) return false;
            if (!guid.Equals(other.guid)) return false;

			return true;
		}
		
		/// <summary>
		/// Create a blank assessment element that doesn't reference any particular
		/// event in the scenario
		/// </summary>
		public AssessmentCriterion()
		{
			guid=Guid.NewGuid();
			// Guid.Empty means the criterion is not tied to any event, which pairs with the
			// AnyTime range set below.
			scenarioEventId=Guid.Empty; // anytime creation
			description="Please enter a description of this assessment requirement";
            internalRef = "";
            expectedTimeRange=new TimeCriterion(TimeCriterionRange.AnyTime);
            responsesGuide = new CriterionResponsesGuide();
		}

		/// <summary>
		/// Create a copy of the provided assessment criterion
		/// </summary>
		/// <param name="reference">the criterion to base on</param>
		public AssessmentCriterion (AssessmentCriterion reference)
		{
			// The copy gets its own fresh guid so it counts as a separate criterion. Clone puts
			// the original guid back afterwards.
			guid=Guid.NewGuid();
			CopyDetailsFrom(reference);
        }

		/// <summary>
		/// Copies all details from the reference to this object except the guid
		/// Useful for snapshot recall of criteria, for example
		/// </summary>
		/// <param name="reference"></param>
		public void CopyDetailsFrom (AssessmentCriterion reference)
		{
			// The guid is deliberately left alone. A null reference throws NullReferenceException
			// here.
			scenarioEventId=reference.scenarioEventId;
			description=reference.description;
            internalRef = reference.internalRef;
			// The time range and the responses guide are copied, so changing either through one
			// criterion leaves the other alone.
			expectedTimeRange=reference.expectedTimeRange==null ? null : new TimeCriterion(reference.expectedTimeRange.TimeRange) { DurationInSeconds=reference.expectedTimeRange.DurationInSeconds };
            responsesGuide = new CriterionResponsesGuide(reference.responsesGuide);
		}
        
		/// <summary>
		/// Create an assessment element that will look for something in the
		/// specified event
		/// </summary>
		/// <param name="scenarioEventId">the id of the event to assess</param>
		public AssessmentCriterion(Guid scenarioEventId): this()
		{
			// The chained default constructor has already set the guid, description and guide;
			// only the event id and time range are overridden here.
			this.scenarioEventId=scenarioEventId;
			expectedTimeRange=new TimeCriterion(TimeCriterionRange.AnyTimeFollowingSpecifiedEvent);
		}

        #region Serialization tracking and compatibility operations
        /// <summary>
        /// Constructor used when deserializing session file
        /// </summary>
        /// <param name="original_info"></param>
        /// <param name="context"></param>
        protected AssessmentCriterion(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(AssessmentCriterion));

            // Only the guid read passes a fallback string (Guid.Empty). The other fields are read
            // without one.
            guid = new Guid(info.GetString("AssessmentCriterion_guid", Guid.Empty.ToString()));
            description = info.GetString("AssessmentCriterion_description");
            internalRef = info.GetString("AssessmentCriterion_internalRef");
            // new Guid(string) throws if the stored text is null or not a guid.
            scenarioEventId = new Guid(info.GetString("AssessmentCriterion_scenarioEventId"));
            expectedTimeRange = (TimeCriterion)info.GetValue("AssessmentCriterion_expectedTimeRange", typeof(TimeCriterion));
            responsesGuide =
                (CriterionResponsesGuide)info.GetValue(
                  "AssessmentCriterion_responsesGuide", typeof(CriterionResponsesGuide));
           if (responsesGuide == null)
            {
                // we're probably deserializing an early avalanche file with a void (serialization version 1),
                // so we'll fix it with the defaults
                Dictionary<string, ScoringInfo> defaultInfos = new Dictionary<string, ScoringInfo>();
                // These upper-case "YES"/"NO" keys differ from the "Yes"/"No" that the
                // CriterionResponsesGuide default constructor creates. Dictionary keys are
                // case-sensitive, so the two spellings are separate responses.
                defaultInfos["YES"] = new ScoringInfo("YES");
                defaultInfos["NO"] = new ScoringInfo("NO");
                responsesGuide = new CriterionResponsesGuide(defaultInfos);
            }
        }

        /// <summary>
        /// Serialization function, which works like serializing a struct
        /// </summary>
        /// <param name="original_info"></param>
        /// <param name="context"></param>
        public virtual void GetObjectData(
          SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(AssessmentCriterion));

            // Renaming any of these keys stops older files from loading, because the deserializing
            // constructor reads the same names. Guids are written as strings and parsed back with
            // new Guid(string).
            info.AddValue("AssessmentCriterion_guid", this.guid.ToString());
            info.AddValue("AssessmentCriterion_description", this.description);
            info.AddValue("AssessmentCriterion_internalRef", this.internalRef);
            info.AddValue("AssessmentCriterion_scenarioEventId", this.scenarioEventId.ToString());
            // TimeCriterion and CriterionResponsesGuide write themselves through their own
            // GetObjectData.
            info.AddValue("AssessmentCriterion_expectedTimeRange", this.expectedTimeRange);
            info.AddValue("AssessmentCriterion_responsesGuide", this.responsesGuide);
        }
        #endregion Serialization tracking and compatibility operations
        #region StrictlyInternal

        /// <summary>
        /// Get the guid of this criterion
        /// </summary>
        public Guid Guid
        {
            get
            {
                return guid;
            }
        }

        #endregion StrictlyInternal

        #region Private

        private Guid guid;
        private string description;
        private string internalRef;
        private Guid scenarioEventId;
        private TimeCriterion expectedTimeRange;
        private CriterionResponsesGuide responsesGuide;
        #endregion Private
        #region Public

        public Guid ScenarioEventId
        {
            get
            {
                return scenarioEventId;
            }
            set
            {
                if (value != scenarioEventId)
                {
                    scenarioEventId = value;
                }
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
                if (value != description)
                {
                    description = value;
                }
            }
        }

        public string InternalRef
        {
            get
            {
                return internalRef;
            }
            set
            {
                if (value != internalRef)
                {
                    internalRef = value;
                }
            }
        }

        public string[] GetPotentialResponses()
        {
            return responsesGuide.GetPotentialResponses();
        }

        /// <summary>
        /// The argument order differs from the guide's method: points come before label here, and
        /// label before points there. The call replaces any existing entry for the response.
        /// </summary>
        public void SetScoringForPotentialResponse(string response, int points, string label, string comment)
        {
            this.responsesGuide.SetScoringInfoForResponse(response, label, points, comment);
        }

        /// <summary>
        /// Removing a response that is not present does nothing.
        /// </summary>
        public void ClearScoringForPotentialResponse(string response)
        {
            this.responsesGuide.RemoveResponse(response);
        }

        /// <summary>
        /// An unknown response gives a null label, 0 points and a null comment. 0 points cannot be
        /// told apart from an entry that is worth 0.
        /// </summary>
        public string GetLabelForResponse(string response)
        {
            return this.responsesGuide.GetLabelForResponse(response);
        }

        public int GetPointsForResponse(string response)
        {
            return this.responsesGuide.GetPointsForResponse(response);
        }

        public string GetDefaultCommentForResponse(string response)
        {
            return this.responsesGuide.GetDefaultCommentForResponse(response);
        }

        /// <summary>
        /// The Set...ForResponse methods create the response entry if it does not exist yet.
        /// </summary>
        public void SetLabelForResponse(string response, string label)
        {
            this.responsesGuide.SetLabelForResponse(response, label);
        }

        public void SetPointsForResponse(string response, int points)
        {
            this.responsesGuide.SetPointsForResponse(response, points);
        }

        public void SetCommentForResponse(string response, string comment)
        {
            this.responsesGuide.SetCommentForResponse(response, comment);
        }

        /// <summary>
        /// Files contain the XML name "AvailableResponses", not the property name, so renaming the
        /// element breaks existing XML.
        /// </summary>
        [XmlElement("AvailableResponses")]
        public CriterionResponsesGuide ResponsesGuide
        {
            get
            {
                return responsesGuide;
            }
            set
            {
                responsesGuide = value;
            }
        }

        /// <summary>
        /// This is the best single response's points, not a sum. For example, Yes = 5 and No = -2
        /// gives 5.
        /// </summary>
        [XmlIgnore]
        public int PointsAvailable
        {
            get
            {
                return responsesGuide.GetMaxPointsAvailable();
            }
        }

        /// <summary>
        /// The time range is left out of XML, so a criterion read from XML keeps the AnyTime range
        /// set by the parameterless constructor.
        /// </summary>
        [XmlIgnore]
        public TimeCriterion ExpectedTimeRange
        {
            get
            {
                return expectedTimeRange;
            }
            set
            {
                // TimeCriterion does not overload !=, so this compares references, not values.
                if (value != expectedTimeRange)
                {
                    expectedTimeRange = value;
                }
            }
        }
        #endregion Public
        #region ICloneable Members

        /// <summary>
        /// Implement cloning since this is used all over the place
        /// in the generic guts
        /// </summary>
        /// <returns>a deep copy</returns>
        public object Clone()
        {
            // Restoring the guid makes the clone Equals the original. The responses guide and the
            // time range are deep-copied.
            AssessmentCriterion clone = new AssessmentCriterion(this);
            clone.guid = guid;
            return clone;
        }

        #endregion

        /// <summary>
        /// Ignores guid and responses, so two separately created criteria with the same
        /// description, time range and event match.
        /// </summary>
        public bool SimilarTo(AssessmentCriterion other)
        {
            if (other == null)
                return false;
            // A null expectedTimeRange on this instance throws here, as it does in Equals.
            if (!Scenario.ImportExportStringCompare(description, other.description)) return false;
            if (!expectedTimeRange.Equals(other.expectedTimeRange)) return false;
            if (!scenarioEventId.Equals(other.scenarioEventId)) return false;
            return true;
        }
  }
}

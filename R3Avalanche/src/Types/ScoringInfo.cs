using System;
using System.Text;
using System.Xml.Serialization;

using R3.Avalanche.Utils;
using System.Runtime.Serialization;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// An automatic scoring guide for a single possible response to an
    /// assessment criterion. This is the element of the scoring guide.
    /// </summary>
    [Serializable()]
    public class ScoringInfo : ICloneable, ISerializable
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor. This one leaves all strings null
        /// and points at 0.
        /// </summary>
        public ScoringInfo()
        {
        }

        /// <summary>
        /// Create a scoring info that has no points or comment assigned to it yet
        /// </summary>
        /// <param name="response">the answer/response that this info will be for</param>
        public ScoringInfo(String response) : this(response, null, 0, null)
        {
        }

        /// <summary>
        /// Create a new scoring info for the specified response that has the specified
        /// content
        /// </summary>
        /// <param name="response">the response/answer that this scoring info is for</param>
        /// <param name="labelIfMatched">the label to assign</param>
        /// <param name="pointsWorthIfMatched">the points to assign</param>
        /// <param name="defaultCommentIfMatched">the text of the rationale comment to assign</param>
        public ScoringInfo(String response, String labelIfMatched,
            int pointsWorthIfMatched, String defaultCommentIfMatched)
        {
            // The response is stored here and also used as the key in CriterionResponsesGuide.
            // Changing Response later does not re-key an entry that is already in a guide.
            this.response = response;
            this.labelIfMatched = labelIfMatched;
            this.pointsWorthIfMatched = pointsWorthIfMatched;
            this.defaultCommentIfMatched = defaultCommentIfMatched;
        }

        #region Serialization tracking and compatibility operations
        /// <summary>
        /// Constructor used when deserializing session file
        /// </summary>
        /// <param name="original_info"></param>
        /// <param name="context"></param>
        protected ScoringInfo(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info =
              Versioning.GetDeserializer(original_info, context, typeof(ScoringInfo));

            // Keys must match the names written in GetObjectData, or older files stop loading.
            response = info.GetString("ScoringInfo_response");
            labelIfMatched = info.GetString("ScoringInfo_labelIfMatched");
            // Points are read as Int32, so the stored value must have been written as an int.
            pointsWorthIfMatched = info.GetInt32("ScoringInfo_pointsWorthIfMatched");
            defaultCommentIfMatched = info.GetString("ScoringInfo_defaultCommentIfMatched");
        }

        /// <summary>
        /// Serialization function, which works like serializing a struct
        /// </summary>
        /// <param name="original_info"></param>
        /// <param name="context"></param>
        public virtual void GetObjectData(
          SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info =
              Versioning.GetSerializer(original_info, context, typeof(ScoringInfo));

            info.AddValue("ScoringInfo_response", response);
            info.AddValue("ScoringInfo_labelIfMatched", labelIfMatched);
            info.AddValue("ScoringInfo_pointsWorthIfMatched", pointsWorthIfMatched);
            info.AddValue("ScoringInfo_defaultCommentIfMatched", defaultCommentIfMatched);
        }
        #endregion Serialization tracking and compatibility operations

        #region Public
        /// <summary>
        /// Get or set the response (answer) that this info is associated with
        /// </summary>
        [XmlAttribute("Response")]
        public String Response
        {
            get
            {
                return response;
            }
            set
            {
                this.response = value;
            }
        }

        /// <summary>
        /// The XML names AutoLabel, AutoPoints and AutoComment are the file format; renaming a
        /// property without its attribute keeps files compatible.
        /// </summary>
        [XmlElement("AutoLabel")]
        public string LabelIfMatched
        {
            get
            {
                return labelIfMatched;
            }
            set
            {
                labelIfMatched = value;
            }
        }

        [XmlElement("AutoPoints")]
        public int PointsWorthIfMatched
        {
            get
            {
                return pointsWorthIfMatched;
            }
            set
            {
                pointsWorthIfMatched = value;
            }
        }

        [XmlElement("AutoComment")]
        public string DefaultCommentIfMatched
        {
            get
            {
                return defaultCommentIfMatched;
            }
            set
            {
                defaultCommentIfMatched = value;
            }
        }
        #endregion

        #region Private

        private string response;
        private string labelIfMatched;
        private int pointsWorthIfMatched;
        private string defaultCommentIfMatched;

        #endregion Private

        #region ICloneable Members

        /// <summary>
        /// A memberwise copy is a full copy here because every field is a string or an int.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion
    }
}

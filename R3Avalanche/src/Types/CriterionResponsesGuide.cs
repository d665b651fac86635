using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using R3.Avalanche.Utils;
using System.Runtime.Serialization;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// This class wraps methods to get and set the lookup table that tells us how many
    /// points different responses are worth. They will always exist in this collection
    /// (though they may be given 0 points).
    /// </summary>
    [Serializable()]
    public class CriterionResponsesGuide: ICloneable, ISerializable
    {
        /// <summary>
        /// Create a new "scoring guide" which is really a glorified hashtable,
        /// that starts out as containing only two potential responses: Yes and No.
        /// </summary>
        public CriterionResponsesGuide()
        {
            // A new guide always holds "Yes" and "No", each with a null label, 0 points and an
            // empty comment. Their case differs from the "YES"/"NO" fallback used when old files
            // are loaded.
            this.scoreInfoPerResponse = new Dictionary<string, ScoringInfo>();

            SetScoringInfoForResponse("Yes", null, 0, "");
            SetScoringInfoForResponse("No", null, 0, "");
        }

        /// <summary>
        /// Copy constructor for this scoring guide
        /// </summary>
        /// <param name="reference">the guide to base on</param>
        public CriterionResponsesGuide(CriterionResponsesGuide reference)
            : this(reference.scoreInfoPerResponse)
        {
        }

        /// <summary>
        /// Create a scoring guide that has the same scoring info as the values
        /// of the input dictionary. This will generate our own copies of those values,
        /// so that the dictionaries won't be linked. (The input dictionary will probably be
        /// one of this class' scoreInfoPerResponse!)
        /// </summary>
        /// <param name="sourceScoreTable">source dictionary</param>
        internal CriterionResponsesGuide(Dictionary<string,ScoringInfo> sourceScoreTable)
        {
            // Each ScoringInfo is cloned into a new dictionary, so editing entries in either guide
            // leaves the other unchanged. A null source throws.
            this.scoreInfoPerResponse = new Dictionary<string, ScoringInfo>();
            
            foreach (string response in sourceScoreTable.Keys)
            {
                // Keys are copied as they are, even if an entry's Response no longer matches its
                // key.
                this.scoreInfoPerResponse[response] = (ScoringInfo)sourceScoreTable[response].Clone();
            }
        }

        #region Serialization tracking and compatibility operations
        /// <summary>
        /// Constructor used when deserializing session file
        /// </summary>
        /// <param name="original_info"></param>
        /// <param name="context"></param>
        protected CriterionResponsesGuide(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info =
              Versioning.GetDeserializer(original_info, context, typeof(CriterionResponsesGuide));

            // The dictionary is stored and read as one value under a single key.
            scoreInfoPerResponse =
                (Dictionary<string,ScoringInfo>)info.GetValue(
                  "CriterionResponsesGuide_scoreInfoPerResponse", typeof(Dictionary<String,ScoringInfo>));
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
              Versioning.GetSerializer(original_info, context, typeof(CriterionResponsesGuide));

            info.AddValue("CriterionResponsesGuide_scoreInfoPerResponse", this.scoreInfoPerResponse);
        }
        #endregion Serialization tracking and compatibility operations

        #region Private

        /// <summary>
        /// Keyed by response text with the default comparer, so "Yes" and "yes" are different
        /// responses.
        /// </summary>
        private Dictionary<string, ScoringInfo> scoreInfoPerResponse;

        /// <summary>
        /// A wrapper method for getting the scoring info for the specified response
        /// that creates a new empty scoring info for the response if it doesn't
        /// exist yet
        /// </summary>
        /// <param name="response">the response</param>
        /// <returns>the scoring info for the specified response</returns>
        private ScoringInfo fetchOrCreateScoringForResponse(String response)
        {
            if (!scoreInfoPerResponse.ContainsKey(response))
            {
                // A created entry has a null label, 0 points and a null comment.
                scoreInfoPerResponse[response] = new ScoringInfo(response);
            }

            return scoreInfoPerResponse[response];
        }
        #endregion Private

        #region Public
        [XmlElement("AutoScoring")]
        public ScoringInfo[] Scorings
        {
            get
            {
                // The array is new, but its elements are the guide's own ScoringInfo objects, so
                // editing one edits the guide.
                ScoringInfo[] inflist = new ScoringInfo[scoreInfoPerResponse.Count];
                scoreInfoPerResponse.Values.CopyTo(inflist, 0);
                return inflist;
            }
            set
            {
                // The setter replaces everything. null leaves the guide empty, a duplicate
                // Response keeps the later entry, and a null Response throws.
                scoreInfoPerResponse.Clear();

                if (value != null)
                {
                    foreach (ScoringInfo info in value)
                    {
                        // Each element is cloned so the caller's array stays detached from the
                        // guide.
                        scoreInfoPerResponse[info.Response] = (ScoringInfo)info.Clone();
                    }
                }
            }
        }

        /// <summary>
        /// Methods for interacting with the scoring/response guide
        /// </summary>
        /// <returns>a list of responses that have scoring info defined in this assessment
        /// criterion</returns>
        public string[] GetPotentialResponses()
        {
            // The order follows dictionary enumeration and is not guaranteed to match insertion
            // order.
            string[] responses = new string[scoreInfoPerResponse.Count];
            scoreInfoPerResponse.Keys.CopyTo(responses, 0);
            return responses;
        }

        /// <summary>
        /// Set all the scoring info (points worth, label, and default rationale comment)
        /// for a single response/answer
        /// </summary>
        /// <param name="response">the response to set up</param>
        /// <param name="label">label for the response, or null if it shouldn't have
        /// a label when chosen</param>
        /// <param name="points">the number of points to award</param>
        /// <param name="comment">the default rational comment for this response, or
        /// null for no such comment</param>
        public void SetScoringInfoForResponse(string response, string label, int points, string comment)
        {
            // This replaces the whole entry, so any label, points or comment not passed again are
            // lost.
            scoreInfoPerResponse[response] =
                new ScoringInfo(response, label,
                  points, comment);
        }

        public string GetLabelForResponse(string response)
        {
            if (scoreInfoPerResponse.ContainsKey(response))
            {
                return scoreInfoPerResponse[response].LabelIfMatched;
            }
            else
            {
                return null;
            }
        }

        public int GetPointsForResponse(string response)
        {
            if (scoreInfoPerResponse.ContainsKey(response))
            {
                return scoreInfoPerResponse[response].PointsWorthIfMatched;
            }
            else
            {
                return 0;
            }
        }

        public string GetDefaultCommentForResponse(string response)
        {
            if (scoreInfoPerResponse.ContainsKey(response))
            {
                return scoreInfoPerResponse[response].DefaultCommentIfMatched;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Create or modify the label for the given response--does not impact the
        /// points or comment for this response
        /// </summary>
        /// <param name="response">response to set up</param>
        /// <param name="label">if null, won't auto-assign a label, otherwise will
        /// label this response</param>
        public void SetLabelForResponse(string response, string label)
        {
            // Only the label changes. The points and comment stay as they were, or as the defaults
            // for a new entry.
            ScoringInfo info = fetchOrCreateScoringForResponse(response);
            info.LabelIfMatched = label;
        }

        /// <summary>
        /// Create or modify the number of points to award for the given response
        /// -- may result in new scoring info for a response being created even when
        /// the response does not yet exist in the guide
        /// </summary>
        /// <param name="response">response to set up</param>
        /// <param name="points">the number of points to award</param>
        public void SetPointsForResponse(string response, int points)
        {
            ScoringInfo info = fetchOrCreateScoringForResponse(response);
            info.PointsWorthIfMatched = points;
        }

        /// <summary>
        /// Create or modify the default rationale comment for this response--does
        /// not impact the points or label for this response
        /// </summary>
        /// <param name="response">response to set up</param>
        /// <param name="comment">rationale comment for this response (null for none)</param>
        public void SetCommentForResponse(string response, string comment)
        {
            ScoringInfo info = fetchOrCreateScoringForResponse(response);
            info.DefaultCommentIfMatched = comment;
        }

        /// <summary>
        /// Removes all scoring info for the specified response/answer
        /// </summary>
        /// <param name="response">the response to remove</param>
        public void RemoveResponse(string response)
        {
            // A response that is not present is ignored.
            scoreInfoPerResponse.Remove(response);
        }

        /// <summary>
        /// Iterates over all possible answers to this question, finds the one with
        /// the highest score, and returns that score. This is important for displaying
        /// the headline total available points per criterion.
        /// </summary>
        /// <returns>The maximum number of points that can be earned by a correct
        /// response</returns>
        public int GetMaxPointsAvailable()
        {
            // Starting at 0 means an empty guide, or one with only negative points, reports 0.
            int max = 0;
            foreach (string key in scoreInfoPerResponse.Keys)
            {
                // Every key comes from the dictionary, so the unknown-response path of
                // GetPointsForResponse is never taken here.
                int points = GetPointsForResponse(key);
                if (points > max)
                {
                    max = points;
                }
            }
            return max;
        }
        #endregion Public

        #region ICloneable Members
        public object Clone()
        {
            // Deep copy: the clone gets new ScoringInfo objects through the dictionary
            // constructor.
            return new CriterionResponsesGuide(this.scoreInfoPerResponse);
        }
        #endregion
    }
}

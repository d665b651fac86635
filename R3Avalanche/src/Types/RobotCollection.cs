using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Represents a collection of robots.
    /// Using serializable because of memory stream serializer to populate the list in the serverconnection context
    /// </summary>
    [Serializable]
    [CollectionDataContract(Name="RobotCollection")]
    public class RobotCollection : AwareList<RobotSummary>, IRobotList
    {
        public RobotCollection() : base()
        {

        }

        /// <summary>
        /// Deserialization is handled entirely by the base list.
        /// </summary>
        protected RobotCollection(System.Runtime.Serialization.SerializationInfo original_info, System.Runtime.Serialization.StreamingContext context)
            : base(original_info, context)
        {
        }

        /// <summary>
        /// Construct a Robot Collection from an existing robot list
        /// </summary>
        public RobotCollection(IRobotList reference) : base()
        {
            // A null reference gives an empty collection. Items are shared with the reference
            // list, not copied.
            if (reference != null)
                foreach (RobotSummary i in reference)
                    this.Add(i);
        }

        /// <summary>
        /// Determines if this list contains the robotId (equality comparison case sensitive)
        /// </summary>
        public bool ContainsRobot(string robotId)
        {
            // Ordinal string comparison. Every item must be a RobotSummary, or the cast throws.
            foreach (object i in this)
                if (((RobotSummary)i).RobotId == robotId) return true;
            return false;
        }

        /// <summary>
        /// Returns an array of Robot Ids in the list
        /// </summary>
        public string[] GetRobotsIdsInvolved()
        {
            // Ids follow list order, and duplicates are kept.
            List<string> list = new List<string>();
            foreach (RobotSummary summary in this)
                list.Add(summary.RobotId);
            return list.ToArray();
        }

        /// <summary>
        /// Gets an array of string descriptions assigned to each robot summary in the list
        /// </summary>
        public string[] GetRobotsInvolvedDescriptions()
        {
            List<string> list = new List<string>();
            foreach (RobotSummary summary in this)
                list.Add(summary.Description);
            return list.ToArray();
        }

        /// <summary>
        /// Searches the list for a matching robot id (case sensitive).  If a match is
        /// found, its robot summary is returned, otherwise null.
        /// </summary>
        public RobotSummary GetRobotDetails(string robotId)
        {
            // Returns the first match when several entries share an id.
            foreach (RobotSummary summary in this)
                if (summary.RobotId == robotId) return summary;
            return null;
        }
    }
}

using System;
using System.Collections.Generic;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Used to store state about which talkers on the client should have option buttons.
    /// </summary>
    [Serializable]
    public class OpinionListState
    {
        public OpinionListState()
        {
            talkerLogins = new List<string>();
            talkerTopics = new List<string>();
        }

		/// <summary>
		/// talkerTopics runs parallel to talkerLogins by index. Every talker needs a key in
		/// topicPerTalker or the indexer throws KeyNotFoundException.
		/// </summary>
		public OpinionListState(List<string> talkers, Dictionary<string, string> topicPerTalker)
		{
			talkerLogins = new List<string>(talkers);
            talkerTopics = new List<string>();
            foreach (var login in talkers)
            {
                talkerTopics.Add(topicPerTalker[login]);
            }
		}

        /// <summary>
        /// Returns all of the logins of talkers that have opinions.
        /// </summary>
		public List<string> Talkers
		{
			// Returns a copy, so changes to it leave this state untouched.
			get { return new List<string>(talkerLogins); }
		}


        /// <summary>
        /// Gets the talk topic for the talker login. If the talker login does not
        /// have an opinion, returns null
        /// </summary>
        public string GetTopicForTalker( string talkerLogin )
		{
			// If a login appears twice, the topic at its first index is returned.
			var index = talkerLogins.IndexOf( talkerLogin );

			if ( index >= 0 )
				return talkerTopics[index];

			return null;
		}

        /// <summary>
        /// Returns true if an opinion is available from this talker.
        /// </summary>
		public bool HasOpinion( string talkerLogin )
		{
			return talkerLogins.Contains( talkerLogin );
		}

        /// <summary>
        /// Copies the state from the param.
        /// </summary>
        public void CopyStateFrom(OpinionListState opinionListState)
        {
            // Both lists are copied, so later changes to the source do not show up here.
            talkerLogins = new List<string>( opinionListState.talkerLogins );
            talkerTopics = new List<string>( opinionListState.talkerTopics );
        }

        private List<string> talkerLogins = new List<string>(); 
		private List<string> talkerTopics = new List<string>();
    }
}

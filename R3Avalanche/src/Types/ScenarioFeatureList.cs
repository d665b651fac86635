using System;
using System.Linq;
using System.Runtime.Serialization;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// An ordered list of scenario features of one kind, with lookups by feature id.
    /// </summary>
    [Serializable]
    public class ScenarioFeatureList<T> : AwareList<T>, IScenarioFeatureList<T> where T : IScenarioFeature
    {
        public ScenarioFeatureList()
        {
        }

        protected ScenarioFeatureList(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
        {
        }

        public string[] GetFeatureIds()
        {
            return this.Select(feature => feature.Id).ToArray();
        }

        public string[] GetFeatureDescriptions()
        {
            return this.Select(feature => feature.Description).ToArray();
        }

        /// <summary>
        /// The default of T when no feature has the id.
        /// </summary>
        public T GetFeatureByID(string id)
        {
            return this.FirstOrDefault(feature => feature.Id == id);
        }
    }
}

using System;
using System.Runtime.Serialization;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Thrown when a database cannot be upgraded by this software, such as a storage version that
    /// needs the separate migration utility.
    /// </summary>
    [Serializable]
    public class DatabaseUpgradeFailedeException : ApplicationException
    {
        public DatabaseUpgradeFailedeException(string message) : base(message) { }

        protected DatabaseUpgradeFailedeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}

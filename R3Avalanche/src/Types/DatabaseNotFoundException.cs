/*
 * Exception type for a database that cannot be found, with the usual message and inner-exception
 * constructors and the protected constructor that rebuilds it from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class DatabaseNotFoundException : ApplicationException
    {
        public DatabaseNotFoundException() { }
        public DatabaseNotFoundException(string message) : base(message) { }
        public DatabaseNotFoundException(string message, Exception inner) : base(message, inner) { }
        protected DatabaseNotFoundException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context) { }
    }
}

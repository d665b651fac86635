using System;
using System.Runtime.Serialization;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// base class for data related exceptions
    /// </summary>
    [Serializable]
    public class DataStoreException : ApplicationException
    {
        /// <summary>
        /// Adds no state of its own. The constructors mirror ApplicationException so derived types
        /// can serialize.
        /// </summary>
        public DataStoreException()
        {
        }

        public DataStoreException(string message) 
            :base(message)
        {
        }

        public DataStoreException(string message, Exception inner)
            :base(message, inner)
        {
        }

        /// <summary>
        /// Needed so the exception can be rebuilt after serialization.
        /// </summary>
        protected DataStoreException(SerializationInfo info, StreamingContext context)
            :base(info, context)
        {
        }
    }

    /// <summary>
    ///Thrown when a write session operation is attempted when another user has the session locked for writing
    /// </summary>
    [Serializable]
    public class SessionLockedException : DataStoreException
    {
        /// <summary>
        /// No constructor takes SessionId or LockedByUser, so the thrower sets them after
        /// construction.
        /// </summary>
        public int SessionId { get; set; }

        public string LockedByUser { get; set; }

        public SessionLockedException()
        {
        }

        public SessionLockedException(string message)
            : base(message)
        {
        }

        public SessionLockedException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected SessionLockedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

/*
 * Defines StartUpErrorData, which pairs a login with the exception raised for it, and
 * ClientServerVersionIncompatible, an exception type for a client and server that cannot work
 * together.
 */
using System;
using R3.Avalanche.Types; 


namespace R3.Avalanche.Client
{
    /// <summary>
    /// Class StartUpErrorData returns the data (username and Exception) coming 
    /// from the RemoteCommsManager.
    /// </summary>
    public class StartUpErrorData
    {
        public Exception Exception { get; private set; }
        public string Login { get; private set; }

        public StartUpErrorData(string login, Exception exception)
        {
            Login = login;
            Exception = exception;
        }
    }

    /// <summary>
    /// Client and server not compatible.
    /// </summary>
    [Serializable]
    public class ClientServerVersionIncompatible : Exception
    {
        public ClientServerVersionIncompatible()
        {}
        public ClientServerVersionIncompatible(string message) : base(message)  
        {}
        public ClientServerVersionIncompatible(string message, Exception innerException) : base(message, innerException)
        {}
        /// <summary>
        /// This serialization constructor lets the [Serializable] exception be rebuilt when it is
        /// deserialized.
        /// </summary>
        protected ClientServerVersionIncompatible(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {} 
    } 


}

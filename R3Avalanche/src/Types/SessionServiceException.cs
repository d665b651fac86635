/*
 * Reports a failure from the session service, optionally carrying the id and state of the session
 * involved and a SessionServiceErrorCode. Without that context the fields stay at -1, Voided and
 * UnspecifiedError. The extra fields are added to serialization after the base exception data,
 * through the Versioning wrapper with prefixed keys.
 */
using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable()]
    public class SessionServiceException : ApplicationException, ISerializable
    {
        //Used for distributing the state of a session, in the
        //event of an incompatible session state request.
        int sessionId = -1;
        SessionState state = SessionState.Voided;
        SessionServiceErrorCode errorCode = SessionServiceErrorCode.UnspecifiedError;

        public SessionServiceException()
        {
        }

        public SessionServiceException( string message )
            : base( message )
        {
        }

        public SessionServiceException( string message, SessionServiceErrorCode errorCode )
            : base( message )
        {
            this.errorCode = errorCode;
        }

        /// <summary>
        /// Reads the id and state from the session, so a null session throws NullReferenceException
        /// before the exception is created.
        /// </summary>
        public SessionServiceException( string message, SessionServiceErrorCode errorCode, SessionDetails session )
            : base( message )
        {
            this.sessionId = session.Id;
            this.state = session.State;
            this.errorCode = errorCode;
        }

        /// <summary>
        /// Copies the session id, state and error code from another exception but not the exception
        /// itself as InnerException, since only the message reaches the base.
        /// </summary>
        public SessionServiceException( string message, SessionServiceException exception )
            : base( message )
        {
            sessionId = exception.sessionId;
            state = exception.state;
            errorCode = exception.errorCode;
        }

        /// <summary>
        /// Keeps the default session id, state and error code; only the message and inner exception
        /// are set.
        /// </summary>
        public SessionServiceException( string message, Exception inner )
            : base( message, inner )
        {
        }

        #region ISerializable Members

        /// <summary>
        /// Serialization ctor
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected SessionServiceException( SerializationInfo original_info, StreamingContext context )
            : base( original_info, context )
        {
            // The base constructor restores the standard exception data first; the three keys read
            // here must match those written in GetObjectData.
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(SessionServiceException));
            sessionId = info.GetInt32("SessionServiceException_sessionId");
            state = (SessionState)info.GetValue("SessionServiceException_state",typeof(SessionState));
            errorCode = (SessionServiceErrorCode)info.GetValue("SessionServiceException_errorCode",typeof(SessionServiceErrorCode));
        }

        public override void GetObjectData( SerializationInfo original_info, StreamingContext context )
        {
            // Base data goes in first so the standard exception fields are written before the
            // versioned fields of this class.
            base.GetObjectData(original_info, context);

            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(SessionServiceException));
            info.AddValue("SessionServiceException_sessionId",sessionId);
            info.AddValue("SessionServiceException_state",state);
            info.AddValue("SessionServiceException_errorCode",errorCode);
        }

        #endregion

        public int SessionId
        {
            get { return sessionId; }
        }

        public SessionState State
        {
            get { return state; }
        }

        public SessionServiceErrorCode ErrorCode
        {
            get { return errorCode; }
        }
    }
}

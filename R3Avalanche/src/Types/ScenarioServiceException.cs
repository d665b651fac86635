/*
 * Exception for scenario service errors that carries a scenario id and an error code alongside the
 * message. All shorter constructors route to the four-argument one. The id and code survive
 * serialization under fixed key names, which GetObjectData writes and the protected constructor
 * reads back.
 */
using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	[Serializable()]
	public class ScenarioServiceException : System.ApplicationException, ISerializable
	{
		private ScenarioServiceErrorCode errorCode;

		/// <summary>
		/// Omitted arguments default to an empty message, scenario id -1, UnspecifiedError and no
		/// inner exception.
		/// </summary>
		public ScenarioServiceException() : this ("", -1, ScenarioServiceErrorCode.UnspecifiedError, null) {}
		public ScenarioServiceException(string message) : this (message, -1, ScenarioServiceErrorCode.UnspecifiedError, null) {}
		public ScenarioServiceException(string message, int scenarioId) : this (message, scenarioId, ScenarioServiceErrorCode.UnspecifiedError, null) {}
		public ScenarioServiceException(string message, System.Exception inner) : this (message, -1, ScenarioServiceErrorCode.UnspecifiedError, inner) {}
		public ScenarioServiceException(string message, ScenarioServiceErrorCode errorCode) : this (message, -1, errorCode, null) {}
		public ScenarioServiceException(string message, int scenarioId, ScenarioServiceErrorCode errorCode) : this (message, scenarioId, errorCode, null) {}

		private int scenarioId = -1;
		public ScenarioServiceException(string message, int scenarioId, ScenarioServiceErrorCode errorCode, System.Exception innerException) : base(message, innerException)
		{
			this.scenarioId = scenarioId;
			this.errorCode = errorCode;
		}

        #region ISerializable methods

        protected ScenarioServiceException(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
        {
            // Reads the same key names that GetObjectData writes, so renaming a key on only one
            // side breaks deserialization.
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof (ScenarioServiceException));

            scenarioId = info.GetInt32 ("ScenarioServiceException_scenarioId");
            errorCode = (ScenarioServiceErrorCode) info.GetValue ("ScenarioServiceException_errorCode", typeof (ScenarioServiceErrorCode));
        }

        /// <summary>
        /// Because the class lists ISerializable again, serialization calls this method rather than
        /// the hidden base one. The base call comes first so the standard exception data is stored
        /// too.
        /// </summary>
        public new virtual void GetObjectData (SerializationInfo original_info, StreamingContext context)
		{
			base.GetObjectData (original_info, context);

            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof (ScenarioServiceException));
			info.AddValue ("ScenarioServiceException_scenarioId", scenarioId);
			info.AddValue ("ScenarioServiceException_errorCode", errorCode);
		}
        #endregion


		/// <summary>
		/// Unlike ErrorCode, this can be changed after construction.
		/// </summary>
		public int ScenarioId
		{
			get {return this.scenarioId;}
			set {this.scenarioId = value;}
		}

		public ScenarioServiceErrorCode ErrorCode
		{
			get {return this.errorCode;}
		}
	}
}

/*
 * An ApplicationException carrying a variable name, which callers set through VarName after
 * construction. It does not derive from SimVarException, so a catch for one type does not catch
 * the other. Its name is serialized under its own key, "SimVarTypeException_m_strVarName", through
 * the Versioning wrappers, and the serialization constructor must read back the same key.
 */
using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	[Serializable]
	public class SimVarTypeException : System.ApplicationException, ISerializable
	{
		public SimVarTypeException() : this("<unknown>")
        {
        }

		public SimVarTypeException(string message) : base ( message ) 
        {
        }

		public SimVarTypeException(string message, Exception inner) : base ( message, inner ) 
        {
        }

        protected SimVarTypeException(SerializationInfo original_info, StreamingContext context) : base(original_info, context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(SimVarTypeException));
            m_strVarName = info.GetString ( "SimVarTypeException_m_strVarName" );
        }

        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            base.GetObjectData(original_info, context);
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(SimVarTypeException));
            info.AddValue("SimVarTypeException_m_strVarName", m_strVarName);
        }

		public string VarName
		{
			get
			{
				return m_strVarName;
			}
			set
			{
				m_strVarName = value;
			}
		}

		private string m_strVarName;

	}
}

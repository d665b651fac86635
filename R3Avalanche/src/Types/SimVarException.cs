/*
 * An ApplicationException that also carries a variable name, which no constructor sets; callers
 * assign VarName. The name survives serialization under the key "SimVarException_m_strVarName",
 * written in GetObjectData and read in the serialization constructor through the Versioning
 * wrappers, so both must use the same key.
 */
using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	[Serializable()]
	public class SimVarException : System.ApplicationException, ISerializable
	{
		/// <summary>
		/// Without a message the base message is "&lt;unknown&gt;".
		/// </summary>
		public SimVarException() : this("<unknown>")
		{
		}

		public SimVarException(string message) : base ( message ) 
		{
		}

		public SimVarException(string message, Exception inner) : base(message, inner)
		{
		}

		protected SimVarException(SerializationInfo original_info, StreamingContext context) : base(original_info, context)
		{
			ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(SimVarException));
			m_strVarName = info.GetString ( "SimVarException_m_strVarName" );
		}

		public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
		{
			base.GetObjectData(original_info, context);
			ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(SimVarException));
			info.AddValue("SimVarException_m_strVarName", m_strVarName);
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

using ProtoBuf;
using R3.Avalanche.Utils;
using System;
using System.Runtime.Serialization;

namespace R3.Avalanche.Types
{
    /// <summary>
    ///  An auxiliary class that makes it easier to store arbitrary objects in an object model that must be serializable.
    ///  By storing the object in serialized form, It avoids needing the objectmodel to explicitly reference the contained type.
    ///  This very important for another performance-related reason; it allows us to avoid turning <see cref="ProtoBuf.Serializer"/> directives <see cref="ProtoMemberAttribute"/> 
    ///  ON for large hierachies.
    /// </summary>
    [ProtoContract, DataContract]
	[System.SerializableAttribute]
	public class BinaryStoredObject<T>
	{
        [ProtoMember(1), DataMember]
        private byte[] storedObject;

		/// <summary>
		/// Parameterless constructor for serializers; it stores default(T).
		/// </summary>
		public BinaryStoredObject() : this(default(T))
		{
		}

		public BinaryStoredObject(T obj)
		{
			Value = obj;
		}

		/// <summary>
		/// The object is kept only as bytes, converted on every get and set through the
		/// FromByteArray and ToByteArray extensions.
		/// </summary>
		public T Value
		{
            get { return (T)storedObject.FromByteArray(); }
            set { storedObject = value.ToByteArray(); }
		}
	}
}

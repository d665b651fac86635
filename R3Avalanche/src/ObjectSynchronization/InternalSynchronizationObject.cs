/*
 * Wraps one shared object's state in a form that can be stored or sent: the object's type as a
 * byte array, its field values as a byte array per name, the names of its extractable fields, a
 * revision number and a sync id. Three encodings are supported: protobuf-net through the
 * ProtoMember tags, .NET ISerializable through GetObjectData and the matching protected
 * constructor, and a raw byte layout through CustomSerialize and CustomDeserialize.
 * ToISynchronizedObject turns the stored bytes back into a live ISharedObject.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics; // REFERENCE: Assembly=System
using System.Linq;
using System.Runtime.Serialization;

using ProtoBuf;             // REFERENCE: Assembly=protobuf-net

using R3.Avalanche.Utils;
using R3.Avalanche.Types;


namespace ObjectSynchronization
{
    [Serializable]
    [ProtoContract]
    public class InternalSynchronizationObject : ISerializable
    {
        /// <summary>
        /// Protobuf tags, not declaration order, identify each field in the stream, so a tag must
        /// not be reused or renumbered.
        /// </summary>
        [ProtoMember(2)] public readonly byte[] objectType;
        [ProtoMember(3)] public Dictionary<string, byte[]> InternalState;
        [ProtoMember(4)] public Set<string> ExtractableFieldNames;
        [ProtoMember(5)] public ulong Revision;
        [ProtoMember(1)] public string SyncUniqueId;

        /// <summary>
        /// Leaves every field at its default; protobuf-net can construct through a non-public
        /// parameterless constructor before filling the tagged members.
        /// </summary>
        protected InternalSynchronizationObject()
        {
        }

        public InternalSynchronizationObject(string syncUniqueId, Type objectType, Dictionary<string, byte[]> internalState, ulong revision)
        {
            // The field-name set comes from the type, not from the keys of internalState.
            this.ExtractableFieldNames = InternalSyncObjectUtils.GetExtractableFieldNames(objectType);
            if (this.ExtractableFieldNames.Count == 0)
            {
                Devel.DebuggerBreak();
            }

            this.InternalState = internalState;
            this.SyncUniqueId = syncUniqueId;
            this.objectType = SerializeUtils.ToByteArray(objectType);
            this.Revision = revision;
        }

        /// <summary>
        /// Copy constructor behind Clone: the set, the dictionary and the type bytes are new
        /// containers, but the byte arrays stored as dictionary values stay shared with the source
        /// object.
        /// </summary>
        public InternalSynchronizationObject(InternalSynchronizationObject syncObject)
        {
            this.ExtractableFieldNames = new Set<string>(syncObject.ExtractableFieldNames);

            if (this.ExtractableFieldNames.Count == 0)
            {
                Devel.DebuggerBreak();
            }

            this.InternalState = new Dictionary<string, byte[]>(syncObject.InternalState);
            this.SyncUniqueId = syncObject.SyncUniqueId;
            this.objectType = (byte[]) syncObject.objectType.Clone();
            this.Revision = syncObject.Revision;
        }

        // Deserialization constructor.  This allows Versioning to be used to customize the serialization based on the version number in the stream
        protected InternalSynchronizationObject(SerializationInfo original_info, StreamingContext context)
        {
            // Reads go through the versioning wrapper, so the key names here must match those
            // written by GetObjectData.
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof (InternalSynchronizationObject));

            try
            {
                this.SyncUniqueId = info.GetString("SyncUniqueId");
            }
            catch (Exception) // handle objects where the id was previously serialized with the GUID or something else.
            {
                // Fallback for a stream whose id was stored as a Guid rather than a string; it is
                // kept as the Guid's string form.
                Guid guid = (Guid) info.GetValue("SyncUniqueId", typeof (Guid));
                this.SyncUniqueId = guid.ToString();
            }

            try
            {
                this.objectType = (byte[]) info.GetValue("ObjectType", typeof (byte[]));
            }
            catch (Exception)
            {
                // Fallback for a stream holding a Type instead of its serialized bytes; it is
                // converted to the byte form used everywhere else.
                Type oldfashionedOneObjectType = (Type) info.GetValue("ObjectType", typeof(Type));
                this.objectType = SerializeUtils.ToByteArray(oldfashionedOneObjectType);
            }

            byte[] tempArray = (byte[]) info.GetValue("InternalState", typeof (byte[]));
            this.InternalState = (Dictionary<string, byte[]>) SerializeUtils.FromByteArray(tempArray);

            // The names were written as a string array, which is why this cast is to string[] and
            // not to a set.
            string[] fields = (string[]) SerializeUtils.FromByteArray((byte[]) info.GetValue("ExtractableFieldNames", typeof (byte[])));
            this.ExtractableFieldNames = new Set<string>(fields);

            this.Revision = info.GetUInt64("Revision");
        }

        public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof (InternalSynchronizationObject));

            info.AddValue("SyncUniqueId", this.SyncUniqueId);
            info.AddValue("ObjectType", this.objectType);
            info.AddValue("InternalState", SerializeUtils.ToByteArray(this.InternalState));
            // The set is flattened to an array, the shape the deserialization constructor reads
            // back.
            info.AddValue("ExtractableFieldNames", SerializeUtils.ToByteArray(this.ExtractableFieldNames.ToArray()));
            info.AddValue("Revision", this.Revision);
        }

        /// <summary>
        /// Conversion problems come back in errorMessages; the object is still instantiated with
        /// whatever state was converted.
        /// </summary>
        public ISharedObject ToISynchronizedObject(CustomSerializerGroup customSerializerGroup, out List<string> errorMessages)
        {
            Dictionary<string, object> objectState = InternalSyncObjectUtils.ConvertInternalStateToObjectState(this.InternalState, customSerializerGroup, out errorMessages);
            return InstantiateSharedObjectWithInternalState(objectState);
        }

        public ISharedObject InstantiateSharedObjectWithInternalState(Dictionary<string, object> internalState)
        {
            // Activator.CreateInstance needs a public parameterless constructor on the real type,
            // and the result must implement ISharedObject or the cast throws.
            ISharedObject synchronizedObject = (ISharedObject) Activator.CreateInstance(this.RealObjectType);
            synchronizedObject.HandleSyncFieldUpdated(internalState);

            return synchronizedObject;
        }

        public Type RealObjectType
        {
            // Deserializes the stored bytes again on every read.
            get { return (Type)SerializeUtils.FromByteArray(this.objectType); }
        }

        public InternalSynchronizationObject Clone()
        {
            return new InternalSynchronizationObject(this);
        }

        /// <summary>
        /// Writes id, type bytes, state dictionary and revision in that order; CustomDeserialize
        /// must read them in the same order. The field-name set is not written, because the public
        /// constructor rebuilds it from the type.
        /// </summary>
        public void CustomSerialize(ref List<byte> resultList, SerializerDelegate serializer)
        {
            SerializeUtilsRawElement.SerializeString(ref resultList, this.SyncUniqueId);
            SerializeUtilsRawElement.SerializeBytes(ref resultList, this.objectType);
            SerializeUtilsRawElement.SerializeDictionary<string, byte[]>(ref resultList, this.InternalState, serializer);
            SerializeUtilsRawElement.SerializeUInt64(ref resultList, this.Revision);
        }

        /// <summary>
        /// Each read advances offset past the element it consumed, leaving offset just after the
        /// revision on return.
        /// </summary>
        public static InternalSynchronizationObject CustomDeserialize(byte[] binValue, ref int offset, DeserializerDelegate deserializer)
        {
            string syncUniqueId = SerializeUtilsRawElement.DeserializeString(binValue, ref offset);
            Type objectType = (Type) SerializeUtils.FromByteArray(SerializeUtilsRawElement.DeserializeBytes(binValue, ref offset));
            Dictionary<string, byte[]> internalState = SerializeUtilsRawElement.DeserializeDictionary<string, byte[]>(binValue, ref offset, deserializer);
            ulong revision = SerializeUtilsRawElement.DeserializeUInt64(binValue, ref offset);

            return new InternalSynchronizationObject(syncUniqueId, objectType, internalState, revision);
        }
    }
}

/*
 * Returns a rejected commit together with the master's current copy of the object. It can be
 * encoded with protobuf, as members 1 and 2, or with a custom byte format.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

using R3.Avalanche;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace ObjectSynchronization
{
    [Serializable]
    [ProtoBuf.ProtoContractAttribute]
    public class SynchronizationCommitConflict
    {
        [ProtoBuf.ProtoMemberAttribute(1)]
        public SynchronizationDiffUpdate LastCommit;
        [ProtoBuf.ProtoMemberAttribute(2)]
        public InternalSynchronizationObject InternalSyncObject;

        protected SynchronizationCommitConflict()
        {
        }

        public SynchronizationCommitConflict(SynchronizationDiffUpdate commit, InternalSynchronizationObject serializedSyncObject)
        {
            LastCommit = commit;
            InternalSyncObject = serializedSyncObject;
        }

        public void CustomSerialize(ref List<byte> resultList, SerializerDelegate serializer)
        {
            // The object is written before the commit, and CustomDeserialize reads them back in
            // that same order, so changing one side requires changing the other.
            InternalSyncObject.CustomSerialize(ref resultList, serializer);
            LastCommit.CustomSerialize(ref resultList, serializer);
        }

        public static SynchronizationCommitConflict CustomDeserialize(byte[] binValue, ref int offset, DeserializerDelegate deserializer)
        {
            InternalSynchronizationObject syncObject = InternalSynchronizationObject.CustomDeserialize(binValue, ref offset, deserializer);
            SynchronizationDiffUpdate commit = SynchronizationDiffUpdate.CustomDeserialize(binValue, ref offset, deserializer);
            return new SynchronizationCommitConflict(commit, syncObject);
        }
    }
}

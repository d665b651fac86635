/*
 * Carries the changes to one synchronized object between BaseRevision and LatestRevision, keyed by
 * state entry name. FullUpdates hold complete serialized values, and DiffUpdates hold diffs to
 * apply to the current value. The object can be encoded by protobuf through its ProtoMember
 * numbers, or by CustomSerialize and CustomDeserialize, whose field order must match.
 * CreateStateObjectChanges turns both maps into the new object values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using R3.Avalanche.Utils;
using R3.Avalanche.Types;

namespace ObjectSynchronization
{
    [ProtoBuf.ProtoContract]
    [Serializable]
    public class SynchronizationDiffUpdate
    {
        [ProtoBuf.ProtoMember(1)]
        public string SyncUniqueId;
        [ProtoBuf.ProtoMember(2)]
        public Dictionary<string, byte[]> FullUpdates = new Dictionary<string, byte[]>();
        [ProtoBuf.ProtoMember(3)]
        public Dictionary<string, byte[]> DiffUpdates = new Dictionary<string, byte[]>();
        [ProtoBuf.ProtoMember(4)]
        public ulong BaseRevision;
        [ProtoBuf.ProtoMember(5)]
        public ulong LatestRevision;

        protected SynchronizationDiffUpdate() { }

        public SynchronizationDiffUpdate(string syncUniqueId, ulong baseRevision, ulong latestRevision)
        {
            SyncUniqueId = syncUniqueId;
            BaseRevision = baseRevision;
            LatestRevision = latestRevision;
        }

        /// <summary>
        /// Decodes the full updates through the serializer group, then applies each diff to the
        /// current value under the same key. objectInternalState must therefore contain every
        /// DiffUpdates key, or the lookup throws KeyNotFoundException. A key present in both maps
        /// ends with the diffed value, since diffs are applied last.
        /// </summary>
        public Dictionary<string, object> CreateStateObjectChanges(IDiffGeneratorGroup diffGenerator, CustomSerializerGroup customSerializerGroup,
            Dictionary<string, object> objectInternalState)
        {
            List<string> diffState;
            Dictionary<string, object> stateChanges = InternalSyncObjectUtils.ConvertInternalStateToObjectState(FullUpdates, customSerializerGroup, out diffState);

            foreach (var kv in DiffUpdates)

            {
                stateChanges[kv.Key] = diffGenerator.ApplyDiff(objectInternalState[kv.Key], kv.Value);
            }

            return stateChanges;
        }

        /// <summary>
        /// Writes id, full updates, diff updates, base revision, then latest revision, and
        /// CustomDeserialize reads them back in exactly this order, so changing one requires
        /// changing the other. Each dictionary is passed to the serializer with its declared type.
        /// </summary>
        public void CustomSerialize(ref List<byte> resultList, SerializerDelegate serializer)
        {
            SerializeUtilsRawElement.SerializeString (ref resultList, SyncUniqueId);
            resultList.AddRange (serializer (typeof(Dictionary<string, byte[]>), FullUpdates));
            resultList.AddRange (serializer (typeof(Dictionary<string, byte[]>), DiffUpdates));
            SerializeUtilsRawElement.SerializeUInt64 (ref resultList, BaseRevision);
            SerializeUtilsRawElement.SerializeUInt64 (ref resultList, LatestRevision);
        }

        public static SynchronizationDiffUpdate CustomDeserialize(byte[] binValue, ref int offset, R3.Avalanche.Utils.DeserializerDelegate deserializer)
        {
            var syncUniqueId = SerializeUtilsRawElement.DeserializeString(binValue, ref offset);

            var fullUpdates = (Dictionary<string, byte[]>)deserializer(typeof(Dictionary<string, byte[]>), binValue, ref offset);
            var diffUpdates = (Dictionary<string, byte[]>)deserializer(typeof(Dictionary<string, byte[]>), binValue, ref offset);
            var baseRevision = SerializeUtilsRawElement.DeserializeUInt64 (binValue, ref offset);
            var latestRevision = SerializeUtilsRawElement.DeserializeUInt64(binValue, ref offset);

            return new SynchronizationDiffUpdate (syncUniqueId, baseRevision, latestRevision) {
                FullUpdates = fullUpdates,
                DiffUpdates = diffUpdates
            };
        }

        /// <summary>
        /// Union of the keys touched by either map; a new Set is built on each read.
        /// </summary>
        public Set<string> StateChanges
        {
            get { var result = new Set<string>(); result.Include(FullUpdates.Keys); result.Include(DiffUpdates.Keys); return result; }
        }

        /// <summary>
        /// Reports only DiffUpdates, one entry per key with its byte size, for example
        /// "Diff[hp]=4bytes | ".
        /// </summary>
        public string DebugText
        {
            get
            {
                var sb = new StringBuilder();
                if (DiffUpdates.Count == 0)
                {
                    sb.Append ("No updates");
                }
                else
                {
                    foreach (var kv in DiffUpdates)
                    {
                        sb.AppendFormat("Diff[{0}]={1}bytes | ",kv.Key, kv.Value.Length);
                    }
                }

                return sb.ToString();
            }
        }
    }
}

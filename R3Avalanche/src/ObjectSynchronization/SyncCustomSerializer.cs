/*
 * Connects the synchronization message types to the custom serializer engine. Initialise stores
 * the engine and group, then registers four types with a handler pair each: the two message types
 * and a list of each. The message handlers delegate to the types' own CustomSerialize and
 * CustomDeserialize and pass the engine's group delegates, so nested fields are encoded by the
 * whole group. Initialise must run before any handler is invoked, because the handlers read the
 * stored engine.
 */
using System;
using System.Collections.Generic;
using System.Text;
using R3.Avalanche.Utils;

namespace ObjectSynchronization
{
    public class SyncCustomSerializer : ISharedObjectCustomSerializer
    {
        /// <summary>
        /// Constant returned by HeaderMarker and shared by all instances.
        /// </summary>
        private static readonly byte[] HEADER = Encoding.UTF8.GetBytes("AVS");
        public byte[] HeaderMarker
        {
            get
            {
                return HEADER;
            }
        }
        private CustomSerializerEngine customSerializerEngine;
        private CustomSerializerGroup customSerializerGroup;
        public void Initialise(CustomSerializerEngine customSerializerEngine, CustomSerializerGroup customSerializerGroup)
        {
            this.customSerializerEngine = customSerializerEngine;
            this.customSerializerGroup = customSerializerGroup;
            // Symbols are numbered from 0 in call order, so moving or inserting a registration
            // changes the symbol of every type after it.
            ushort symbol = 0;
            customSerializerEngine.RegisterSymbol(symbol++, typeof(SynchronizationCommitConflict), 0,
            serializeSynchronizationCommitConflict, deserializeSynchronizationCommitConflict, null);
            customSerializerEngine.RegisterSymbol(symbol++, typeof(SynchronizationDiffUpdate), 0, serializeSynchronizationDiffUpdate, deserializeSynchronizationDiffUpdate, null);
            // The list types use the engine's generic SerializeList and DeserializeList rather
            // than handlers of their own.
            customSerializerEngine.RegisterSymbol(symbol++, typeof(List<SynchronizationDiffUpdate>), 0, customSerializerEngine.SerializeList<SynchronizationDiffUpdate>, customSerializerEngine.DeserializeList<SynchronizationDiffUpdate>, null);
            customSerializerEngine.RegisterSymbol(symbol++, typeof(List<SynchronizationCommitConflict>), 0, customSerializerEngine.SerializeList<SynchronizationCommitConflict>, customSerializerEngine.DeserializeList<SynchronizationCommitConflict>, null);
        }
        /// <summary>
        /// Returns null, so no type is mapped to an alias here.
        /// </summary>
        public Type GetAliasType(Type type)
        {
            return null;
        }
        private void serializeSynchronizationCommitConflict(ref List<byte> resultList, object objValue)
        {
            ((SynchronizationCommitConflict)objValue).CustomSerialize(ref resultList, customSerializerEngine.GroupSerializeWithoutHeader);
        }
        private void deserializeSynchronizationCommitConflict(byte[] binValue, ref int offset, Type type, out object result)
        {
                 result = SynchronizationCommitConflict.CustomDeserialize(binValue, ref offset, customSerializerEngine.groupDeserializerDelegate);
        }
        private void deserializeSynchronizationDiffUpdate(byte[] binValue, ref int offset, Type type, out object result)
        {
                 result = SynchronizationDiffUpdate.CustomDeserialize(binValue, ref offset, customSerializerEngine.groupDeserializerDelegate);
        }
        private void serializeSynchronizationDiffUpdate(ref List<byte> resultList, object objValue)
        {
            SynchronizationDiffUpdate update = (SynchronizationDiffUpdate)objValue;
            update.CustomSerialize(ref resultList, customSerializerEngine.GroupSerializeWithoutHeader);
        }
    }
}

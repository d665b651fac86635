/*
 * Extends List with ordered content equality, custom serialization and diffs for synchronization.
 * The diff work goes to InternalSyncObjectUtils, which receives array snapshots of the old and new
 * lists. ApplyDiff wraps the rebuilt sequence in a new SharedList, and the receiving list itself
 * is left as it was.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Linq;
using R3.Avalanche.Utils;

namespace ObjectSynchronization
{
    [Serializable()]
    public class SharedList<ElementType> : List<ElementType>, ISynchronizableValueType, IDiffValueType, IGenericCustomSerializable
    {
        public SharedList()
            : base()
        {
        }
        public SharedList(int capacity)
            : base(capacity)
        {
        }
        public SharedList(IEnumerable<ElementType> collection)
            : base(collection)
        {
        }
        public bool SyncEquals(ISynchronizableValueType value)

        {
            return Equals(value);
        }
        /// <summary>
        /// Equal only to a SharedList of the same element type with the same count and
        /// object.Equals at every index, so order matters: [1,2] differs from [2,1].
        /// </summary>
        public override bool Equals(object value)
        {
            SharedList<ElementType> list = value as SharedList<ElementType>;
            if (list == null)
            {
                return false;
            }
            if (this.Count != list.Count)
            {
                return false;
            }
            for (int i = 0; i < Count; i++)
            {
                if (!object.Equals(this[i], list[i]))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Hashing on Count alone agrees with Equals, since equal lists always have equal counts.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Count.GetHashCode();
        }
        public void CustomSerialize(ref List<byte> resultList, SerializerDelegate serializer)
        {
            SerializeUtilsRawElement.SerializeEnumerable<ElementType>(ref resultList, (IEnumerable<ElementType>)this, serializer);
        }
        public static SharedList<ElementType> CustomDeserialize(byte[] value, ref int offset, DeserializerDelegate deserializer)
        {
            return new SharedList<ElementType>(SerializeUtilsRawElement.DeserializeEnumerable<ElementType>(value, ref offset, deserializer));
        }
        /// <summary>
        /// Always reports success, so toValue must be a SharedList of the same element type for the
        /// cast to go through.
        /// </summary>
        public bool GenerateDiff(IDiffGeneratorGroup diffGenerator, CustomSerializerGroup customSerializerGroup, object toValue, out byte[] result)
        {
            InternalSyncObjectUtils.GenerateDiffToIEnumerable<ElementType>(diffGenerator, customSerializerGroup, this.ToArray(), ((SharedList<ElementType>)toValue).ToArray(), out result);
            return true;
        }
        public object ApplyDiff(IDiffGeneratorGroup diffGenerator, CustomSerializerGroup customSerializerGroup, byte[] diff)
        {
            return new SharedList<ElementType>(InternalSyncObjectUtils.ApplyDiffToIEnumerable<ElementType>(diffGenerator, customSerializerGroup, this.ToArray(), diff));
        }
    }
}

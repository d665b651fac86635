/*
 * Extends Set with membership equality, custom serialization and diffs for synchronization. A diff
 * holds two serialized sets: the items added and the items removed on the way from this to the new
 * set. Applying it copies the receiver, includes the added items, excludes the removed ones and
 * returns the copy. Element values are never diffed one by one; they are only added or removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Linq;
using R3.Avalanche.Utils;
using R3.Avalanche.Types;

namespace ObjectSynchronization
{
    [Serializable()]
    public class SharedSet<ElementType> : Set<ElementType>, ISynchronizableValueType, IDiffValueType, IGenericCustomSerializable
    {
        public SharedSet()
            : base()
        {
        }
        public SharedSet(ElementType[] items)
            : base(items)
        {
        }
        public SharedSet(IEnumerable<ElementType> items)
            : base(items)
        {
        }
        public bool SyncEquals(ISynchronizableValueType value)
        {
            return Equals(value);
        }
        /// <summary>
        /// Equal when the other SharedSet has the same count and contains every element of this;
        /// enumeration order plays no part.
        /// </summary>
        public override bool Equals(object value)
        {
            SharedSet<ElementType> set = value as SharedSet<ElementType>;
            if (set == null)
            {
                return false;
            }
            if (this.Count != set.Count)
            {
                return false;
            }
            foreach (ElementType var in this)
            {
                if (!set.Contains(var))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// A hash based on Count stays consistent with Equals, which requires equal counts.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Count.GetHashCode();
        }
        public void CustomSerialize(ref List<byte> list, SerializerDelegate serializer)
        {
            SerializeUtilsRawElement.SerializeEnumerable<ElementType>(ref list, (IEnumerable<ElementType>)this, serializer);
        }
        /// <summary>
        /// Public and static with this exact signature because SyncGenericCustomSerializer finds it
        /// by reflection.
        /// </summary>
        public static SharedSet<ElementType> CustomDeserialize(byte[] value, ref int offset, DeserializerDelegate deserializer)
        {
            return new SharedSet<ElementType>(SerializeUtilsRawElement.DeserializeEnumerable<ElementType>(value, ref offset, deserializer));
        }
        /// <summary>
        /// Example: this {1,2} and toSet {2,3} give included {3} and excluded {1}. Both sets are
        /// serialized even when empty, so the result always has two sections.
        /// </summary>
        public bool GenerateDiff(IDiffGeneratorGroup diffGenerator, CustomSerializerGroup customSerializerGroup, object toValue, out byte[] result)
        {
            SharedSet<ElementType> toSet = toValue as SharedSet<ElementType>;
            if (toSet == null)
            {
                result = null;
                return false;
            }
            Set<ElementType> includedItems = new Set<ElementType>();
            foreach (ElementType item in toSet)
            {
                if (!this.Contains(item))
                {
                    includedItems.Include(item);
                }
            }
            Set<ElementType> excludedItems = new Set<ElementType>();
            foreach (ElementType item in this)
            {
                if (!toSet.Contains(item))
                {
                    excludedItems.Include(item);
                }
            }
            byte[] includedItemsBin = customSerializerGroup.ToByteArray(includedItems);
            byte[] excludedItemsBin = customSerializerGroup.ToByteArray(excludedItems);
            List<byte> resultBin = new List<byte>();
            SerializeUtilsRawElement.SerializeBytes(ref resultBin, includedItemsBin);
            SerializeUtilsRawElement.SerializeBytes(ref resultBin, excludedItemsBin);
            result = resultBin.ToArray();
            return true;
        }
        /// <summary>
        /// Reads the sections in the order they were written: included first, then excluded.
        /// </summary>
        public object ApplyDiff(IDiffGeneratorGroup diffGenerator, CustomSerializerGroup customSerializerGroup, byte[] diff)
        {
            int offset = 0;
            byte[] includedItemsBin = SerializeUtilsRawElement.DeserializeBytes(diff, ref offset);
            Set<ElementType> includedItems = (Set<ElementType>)customSerializerGroup.FromByteArray(includedItemsBin);
            byte[] excludedItemsBin = SerializeUtilsRawElement.DeserializeBytes(diff, ref offset);
            Set<ElementType> excludedItems = (Set<ElementType>)customSerializerGroup.FromByteArray(excludedItemsBin);
            // Working on a copy leaves the receiver unchanged, and because include runs before
            // exclude, an item listed in both sections ends up absent.
            SharedSet<ElementType> result = new SharedSet<ElementType>(this);
            result.Include(includedItems);
            result.Exclude(excludedItems);
            return result;
        }
    }
}

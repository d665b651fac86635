/*
 * Extends Dictionary with content equality, custom serialization and key-level diffs for
 * synchronization. GenerateDiff compares an older dictionary (this) with a newer one and encodes
 * two sections. The first holds changed or added entries, each tagged as a partial diff or a full
 * value; the second holds removed keys. ApplyDiff reads the sections back, applies them to a copy
 * built with the same comparer and returns that copy, so the receiver stays unchanged. Nested
 * values are diffed through the IDiffGeneratorGroup passed in, so a value that is itself a shared
 * collection can travel as a partial update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

using System.Linq;
using R3.Avalanche.Utils;
using R3.Avalanche.Types;

namespace ObjectSynchronization
{
    [Serializable()]
    public class SharedDictionary<ElementKey, ElementValue> : Dictionary<ElementKey, ElementValue>, ISynchronizableValueType, IDiffValueType, IGenericCustomSerializable
    {
        public SharedDictionary()
            : base()
        {
        }
        public SharedDictionary(int capacity)
            : base(capacity)
        {
        }
        public SharedDictionary(IEqualityComparer<ElementKey> comparer)
            : base(comparer)
        {
        }
        public SharedDictionary(int capacity, IEqualityComparer<ElementKey> comparer)
            : base(capacity, comparer)
        {
        }
        public SharedDictionary(IDictionary<ElementKey, ElementValue> dictionary)
            : base(dictionary)
        {
        }
        public SharedDictionary(IDictionary<ElementKey, ElementValue> dictionary, IEqualityComparer<ElementKey> comparer)
            : base(dictionary, comparer)
        {
        }
        protected SharedDictionary(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        public bool SyncEquals(ISynchronizableValueType value)
        {
            return Equals(value);
        }
        /// <summary>
        /// Equality is by contents through StructureUtils, and only against a SharedDictionary with
        /// the same type arguments; any other object, a plain Dictionary included, compares
        /// unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            SharedDictionary<ElementKey, ElementValue> target = obj as SharedDictionary<ElementKey, ElementValue>;
            if (target == null)
            {
                return false;
            }
            return StructureUtils.IsDictionaryEquals(this, target);
        }
        private bool isByteArrayEquals(object obj1, object obj2)
        {
            Array array1 = obj1 as Array;
            Array array2 = obj2 as Array;
            return StructureUtils.IsArrayEquals(array1, array2);
        }
        /// <summary>
        /// Every instance hashes to 0, so dictionaries with equal contents always share a hash
        /// bucket, whatever those contents are.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }
        public void CustomSerialize(ref List<byte> list, SerializerDelegate serializer)
        {
            SerializeUtilsRawElement.SerializeDictionary<ElementKey, ElementValue>(ref list, (IDictionary<ElementKey, ElementValue>)this, serializer);
        }
        /// <summary>
        /// Public and static so SyncGenericCustomSerializer can find it by reflection with the
        /// signature (byte[], ref int, DeserializerDelegate).
        /// </summary>
        public static SharedDictionary<ElementKey, ElementValue> CustomDeserialize(byte[] value, ref int offset, DeserializerDelegate deserializer)
        {
            return new SharedDictionary<ElementKey, ElementValue>(SerializeUtilsRawElement.DeserializeDictionary<ElementKey, ElementValue>(value, ref offset, deserializer));
        }
        /// <summary>
        /// Leading byte of each merged entry: 1 marks a payload that is a diff to apply to the
        /// current value, and 0 marks the full serialized value.
        /// </summary>
        private const byte PARTIAL_FLAG_BYTE = 1;
        private const byte FULL_FLAG_BYTE = 0;
        /// <summary>
        /// Returns false only when toValue is not a SharedDictionary with the same type arguments.
        /// Otherwise the result always holds two length-prefixed sections, and a section is passed
        /// as null when it has nothing in it.
        /// </summary>
        public bool GenerateDiff(IDiffGeneratorGroup diffGenerator, CustomSerializerGroup customSerializerGroup, object toValue, out byte[] result)
        {
            SharedDictionary<ElementKey, ElementValue> toDict = toValue as SharedDictionary<ElementKey, ElementValue>;
            if (toDict == null)
            {
                result = null;
                return false;
            }
            //Merged elements: elements with new value or have diffs from the old value
            Dictionary<ElementKey, byte[]> mergedElements = new Dictionary<ElementKey, byte[]>();
            foreach (KeyValuePair<ElementKey, ElementValue> elementPair in toDict)
            {
                if (this.ContainsKey(elementPair.Key))
                {
                    //Check for diff
                    ElementValue fromValue = this[elementPair.Key];
                    ElementValue toValue2 = toDict[elementPair.Key];
                    byte[] fromBytes = fromValue as byte[];
                    byte[] toBytes = toValue2 as byte[];
                    // Byte-array values are compared by content, because object.Equals would only
                    // compare references.
                    if (fromBytes != null && toBytes != null)
                    {
                        if (StructureUtils.IsArrayEquals(fromBytes, toBytes))
                        {
                            continue;
                        }
                    }
                    else if (object.Equals(fromValue, toValue2))
                    {
                        continue;
                    }
                    byte[] partialUpdateBytes;
                    // When no plugin can diff the pair, control falls through to sending the full
                    // value.
                    if (diffGenerator.GenerateDiff(fromValue, toValue2, out partialUpdateBytes))
                    {
                        List<byte> updateBinary = new List<byte>();
                        updateBinary.Add(PARTIAL_FLAG_BYTE);
                        SerializeUtilsRawElement.SerializeBytes(ref updateBinary, partialUpdateBytes);
                        mergedElements[elementPair.Key] = updateBinary.ToArray();
                        continue;
                    }
                }
                //Include full valuie
                List<byte> newValueBinary = new List<byte>();
                // New keys, and changed values that have no partial diff, land here. Example:
                // going from {a:1,b:2} to {a:1,b:3,c:4} with no generator accepting ints, a is
                // skipped, while b and c get entries of byte 0 followed by the serialized 3 and 4.
                newValueBinary.Add(FULL_FLAG_BYTE);
                byte[] binaryValue = customSerializerGroup.ToByteArray(elementPair.Value);
                // A null serialization result is written as an empty payload, so every entry
                // carries one.
                SerializeUtilsRawElement.SerializeBytes(ref newValueBinary, binaryValue ?? new byte[0]);
                mergedElements[elementPair.Key] = newValueBinary.ToArray();
            }
            //Check for deleted elements
            Set<ElementKey> deletedElements = new Set<ElementKey>();
            // Keys present only in this are removed on apply; in the example above no key is
            // removed, so that section is null.
            foreach (ElementKey key in this.Keys)
            {
                if (!toDict.ContainsKey(key))
                {
                    deletedElements.Include(key);
                }
            }
            byte[] mergedElementsBytes = mergedElements.Any() ? customSerializerGroup.ToByteArray(mergedElements) : null;
            byte[] deletedElementsBytes = deletedElements.Any() ? customSerializerGroup.ToByteArray(deletedElements) : null;
            List<byte> resultBytes = new List<byte>();
            SerializeUtilsRawElement.SerializeBytes(ref resultBytes, mergedElementsBytes);
            SerializeUtilsRawElement.SerializeBytes(ref resultBytes, deletedElementsBytes);
            result = resultBytes.ToArray();
            return true;
        }
        public object ApplyDiff(IDiffGeneratorGroup diffGenerator, CustomSerializerGroup customSerializerGroup, byte[] diff)
        {
            // Sections are read in the order GenerateDiff wrote them, and a null section means
            // nothing to merge or delete.
            int offset = 0;
            byte[] mergedElementsBin = SerializeUtilsRawElement.DeserializeBytes(diff, ref offset);
            Dictionary<ElementKey, byte[]> mergedElements = mergedElementsBin != null ? (Dictionary<ElementKey, byte[]>)customSerializerGroup.FromByteArray(mergedElementsBin) : new Dictionary<ElementKey, byte[]>();
            byte[] deletedElementsBin = SerializeUtilsRawElement.DeserializeBytes(diff, ref offset);
            Set<ElementKey> deletedElements = deletedElementsBin != null ? (Set<ElementKey>)customSerializerGroup.FromByteArray(deletedElementsBin) : new Set<ElementKey>();
            // The copy keeps this.Comparer, so key lookups in the result behave as they do in the
            // source.
            SharedDictionary<ElementKey, ElementValue> result = new SharedDictionary<ElementKey, ElementValue>(this, this.Comparer);
            foreach (KeyValuePair<ElementKey, byte[]> elementBin in mergedElements)
            {
                byte[] partial_normalBin = elementBin.Value;
                bool isPartialFlagSet = partial_normalBin[0] == PARTIAL_FLAG_BYTE;
                int innerOffset = 1;
                byte[] actualUpdateBin = SerializeUtilsRawElement.DeserializeBytes(partial_normalBin, ref innerOffset);
                if (isPartialFlagSet)
                {
                    // A partial entry needs its key to exist already, because the new value is
                    // rebuilt from the current one through the plugin chain.
                    result[elementBin.Key] = (ElementValue)diffGenerator.ApplyDiff(result[elementBin.Key], actualUpdateBin);
                }
                else
                {
                    result[elementBin.Key] = (ElementValue)customSerializerGroup.FromByteArray(actualUpdateBin);
                }
            }
            // Deletions run after merges, so a key listed in both sections ends up removed.
            foreach (ElementKey deletedElement in deletedElements)
            {
                result.Remove(deletedElement);
            }
            return result;
        }
    }
}

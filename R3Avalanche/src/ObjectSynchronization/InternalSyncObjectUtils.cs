/*
 * Decides by reflection which fields of a shared object are synchronized, reads their values and
 * serializes each one into a byte array keyed by field name. It can also turn such byte state back
 * into objects. The field choice in GetExtractableFieldNames is reused by validation, extraction
 * and the interface lookup, so all three see the same fields. It also builds and applies diffs at
 * three levels: whole-state diffs of full and partial field updates, arrays as per-index entries
 * plus a final length, and dictionaries as addition, modification and removal segments. Generators
 * and appliers must write and read these segments in the same order.
 */
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

// ReSharper disable once CheckNamespace

namespace ObjectSynchronization
{
    /// <summary>
    /// Utility methods for internal use.
    /// </summary>
    public static class InternalSyncObjectUtils
    {
        #region Constants

        /// <summary>
        /// Non-primitive types that IsTypeSyncable accepts by full name, on top of primitives,
        /// byte[] and the interface. Guid is listed because it is a struct but not a primitive, so
        /// it would otherwise be rejected.
        /// </summary>
        private static readonly List<string> SUPPORTED_TYPES = new List<string>
        {
            typeof(Guid).FullName
        };

        // ReSharper disable InconsistentNaming
        private static readonly Type ISYNCHRONIZABLE_VALUE_TYPE = typeof(ISynchronizableValueType);
        /// <summary>
        /// The name is cached because Type.GetInterface looks interfaces up by name string, not by
        /// Type.
        /// </summary>
        private static readonly String ISYNCHRONIZABLE_VALUE_TYPE_NAME = ISYNCHRONIZABLE_VALUE_TYPE.FullName;
        // ReSharper restore InconsistentNaming
        private const BindingFlags DEFAULT_BINDING = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
        /// <summary>
        /// First byte of each per-item entry in array and dictionary-modification diffs: the
        /// payload is a diff to apply to the old item.
        /// </summary>
        private const byte PARTIAL_FLAG_BYTE = 1;
        /// <summary>
        /// The payload is the full serialized new item. Appliers test only for PARTIAL_FLAG_BYTE,
        /// so any first byte other than 1 is read as a full item.
        /// </summary>
        private const byte FULL_FLAG_BYTE = 0;

        #endregion

        #region Public methods

        /// <summary>
        /// Check if the ISynchronizedObject implementation is not valid, e.g all the fields are not serializable or syncable.
        /// </summary>
        /// <param name="syncObject"></param>
        public static void AssertISynchronizedObjectIsValid(ISharedObject syncObject)
        {
            // Rejected before GetType is called on it, which would otherwise throw a
            // NullReferenceException.
            if (syncObject == null)
            {
                throw new ArgumentException("Sync Object can't be null.");
            }

            Type syncObjectType = syncObject.GetType();

            // GetConstructor with Type.EmptyTypes finds only a public parameterless constructor,
            // so a type whose only parameterless constructor is private or protected fails here.
            if (syncObjectType.GetConstructor(Type.EmptyTypes) == null)
            {
                throw new ArgumentException("Please make sure the registered object has empty constructor.");
            }

            if (!syncObjectType.IsClass)
            {
                throw new ArgumentException("The object needs to be a class (e.g can be referred by reference).");
            }

            // Only the fields that the sharing rules select are checked. The first field that
            // fails throws, so a single call reports at most one bad field.
            foreach (string fieldName in GetExtractableFieldNames(syncObject.GetType()))
            {
                // The same binding flags as GetExtractableFieldNames, so every returned name
                // resolves to a FieldInfo here.
                FieldInfo fieldInfo = syncObjectType.GetField(fieldName, DEFAULT_BINDING);
                Type fieldType = fieldInfo.FieldType;

                // IsSerializable is true for types marked [Serializable]. Primitives, byte[] and
                // Guid all pass this test.
                if (!fieldType.IsSerializable)
                {
                    throw new ArgumentException(
                        String.Format(
                            "Failed to synchronize field with name {0}.{1} because the field is not serializable.",
                            syncObjectType.FullName, fieldInfo.Name));
                }
                // Serializable is not enough on its own: a serializable string or List field still
                // fails here, because IsTypeSyncable does not accept it.
                if (!IsTypeSyncable(fieldType))
                {
                    throw new ArgumentException(
                        String.Format(
                            "Failed to synchronize field with name {0}.{1} because the field type can only be primitives types, or implements interface {2}.",
                            syncObjectType.FullName, fieldInfo.Name, ISYNCHRONIZABLE_VALUE_TYPE.Name));
                }
            }
        }

        /// <summary>
        /// Assert Type is syncable.
        /// </summary>
        /// <param name="type"></param>
        public static void AssertTypeSyncable(Type type)
        {
            // The same test applied to each field in AssertISynchronizedObjectIsValid, used here
            // for a single type.
            if (!IsTypeSyncable(type))
            {
                throw new ArgumentException(
                    "The type needs to implements sync equals.");
            }
        }

        /// <summary>
        /// Get shared fields by looking at the looking at the attribute and type of each field.
        /// </summary>
        /// <param name="sync_object_type"></param>
        /// <returns></returns>
        public static Set<string> GetExtractableFieldNames(Type sync_object_type)
        {
            // With no SharingModeAttribute on the class, every instance field is shared unless it
            // is marked UnsharedField.
            bool is_full_sync = true;

            // Look for class level sync attribute
            foreach (object attribute in sync_object_type.GetCustomAttributes(true))
            {
                if ((attribute is SharingModeAttribute))
                {
                    // Any other SharingMode switches to opt-in, where only fields marked
                    // SharedField are taken. If several SharingModeAttribute instances are found,
                    // the last one seen decides.
                    is_full_sync = ((SharingModeAttribute)attribute).SharingMode == SharingMode.AutomaticSharing;
                }
            }

            // Compose the field names for sync
            Set<string> field_names = new Set<string>();
            // Example: under AutomaticSharing, fields a, b and c where c has UnsharedField give
            // {a, b}. Under another mode with only a marked SharedField, they give {a}.
            foreach (FieldInfo field in sync_object_type.GetFields(DEFAULT_BINDING))
            {
                if (needToExtractField(is_full_sync, field))
                {
                    field_names.Include(field.Name);
                }
            }
            return field_names;
        }

        /// <summary>
        /// Extract the field values with the specified field names from the ISharedObject and then serialize them.
        /// </summary>
        /// <param name="fieldNames"></param>
        /// <param name="syncObject"></param>
        /// <param name="customSerializerGroup"></param>
        /// <returns></returns>
        public static Dictionary<string, byte[]> ExtractState(Set<string> fieldNames, ISharedObject syncObject, CustomSerializerGroup customSerializerGroup)
        {
            var serializedInternalState = new Dictionary<string, byte[]>();

            // Runs in two stages: ExtractStateObject reads the raw values, then each value is
            // serialized with customSerializerGroup. A null syncObject therefore yields an empty
            // dictionary.
            var extractObjectState = ExtractStateObject(fieldNames, syncObject);
            foreach (var nameToValuePair in extractObjectState)
            {
                serializedInternalState[nameToValuePair.Key] = customSerializerGroup.ToByteArray(nameToValuePair.Value);
            }
            return serializedInternalState;
        }

        /// <summary>
        /// Extract the object field value from the ISharedObject
        /// </summary>
        /// <param name="fieldNames"></param>
        /// <param name="syncObject"></param>
        /// <returns></returns>
        public static Dictionary<string, object> ExtractStateObject(Set<string> fieldNames, ISharedObject syncObject)
        {
            var nameToValue = new Dictionary<string, object>();
            // A null object gives an empty result instead of an exception.
            if (syncObject != null)
            {
                Type syncObjectType = syncObject.GetType();
                // Compose the field names for sync
                foreach (string fieldName in fieldNames)
                {
                    // The names are expected to be ones GetExtractableFieldNames returned for this
                    // type. A name the type lacks gives a null FieldInfo here.
                    FieldInfo fieldInfo = syncObjectType.GetField(fieldName, DEFAULT_BINDING);
                    object value = fieldInfo.GetValue(syncObject);
                    nameToValue[fieldInfo.Name] = value;
                }
            }
            return nameToValue;
        }

        /// <summary>
        /// Deserialize the internal state to object state.
        /// </summary>
        /// <param name="internalState"></param>
        /// <param name="customSerializerGroup"></param>
        /// <param name="errorMessages"></param>
        /// <returns></returns>
        public static Dictionary<string, object> ConvertInternalStateToObjectState(Dictionary<string, byte[]> internalState, CustomSerializerGroup customSerializerGroup, out List<string> errorMessages)
        {
            // Failures do not stop the loop. A field that cannot be deserialized is left out of
            // the result and gets one message. Example: 3 entries with 1 bad entry give 2 values
            // and 1 message.
            errorMessages = new List<string>();
            var nameToValue = new Dictionary<string, object>();
            foreach (var nameValuePair in internalState)
            {
                try
                {
                    nameToValue[nameValuePair.Key] = customSerializerGroup.FromByteArray(nameValuePair.Value);
                }
                catch (Exception e)
                {
                    errorMessages.Add(String.Format("Can not restore field name: {0}. Exception occurred: {1}", nameValuePair.Key, e.Message));
                }
            }
            return nameToValue;
        }

        #endregion

        #region Private methods
        
        private static bool IsTypeSyncable(Type type)
        {
            // IsPrimitive covers bool, the integer types, char, double and float. It does not
            // cover string or decimal, so fields of those types fail unless they appear in
            // SUPPORTED_TYPES.
            if (type.IsPrimitive)
            {
                return true;
            }
            if (type == typeof(byte[]))
            {
                return true;
            }

            // Any class or struct that implements ISynchronizableValueType is accepted, whatever
            // its own fields are.
            if (type.GetInterface(ISYNCHRONIZABLE_VALUE_TYPE_NAME) != null)
            {
                return true;
            }

            if (SUPPORTED_TYPES.Contains(type.FullName))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A field marked UnsharedField is always excluded, even when it also has SharedField or
        /// the class uses AutomaticSharing. Otherwise the field is included under full sync, or
        /// when it carries SharedField.
        /// </summary>
        private static bool needToExtractField(bool is_full_sync, FieldInfo field)
        {
            object[] attributes = field.GetCustomAttributes(true);
            if (attributes != null)
            {
                bool has_sync_attribute = false;
                foreach (object attribute in attributes)
                {
                    if ((attribute is UnsharedField))
                    {
                        return false;
                    }
                    if (attribute is SharedField)
                    {
                        has_sync_attribute = true;
                    }
                }

                // Example: with is_full_sync false, a field that has only SharedField gives true
                // and an unmarked field gives false.
                return is_full_sync || has_sync_attribute;
            }

            return false;
        }

        /// <summary>
        /// Get fields names with the type implements .NET interface name ISynchronizableValueType.
        /// </summary>
        /// <param name="objectType"></param>
        /// <returns></returns>
        public static Set<string> GetISynchronizableValueFieldNames(Type objectType)
        {
            // Returns the subset of the extractable fields, as chosen by the sharing rules, whose
            // declared type implements ISynchronizableValueType.
            return getAllFieldsWithInterface(objectType, ISYNCHRONIZABLE_VALUE_TYPE_NAME);
        }

        private static Set<string> getAllFieldsWithInterface(Type objectType, string interfaceFullName)
        {
            Set<string> results = new Set<string>();
            // Compose the field names for sync
            foreach (string fieldName in GetExtractableFieldNames(objectType))
            {
                FieldInfo fieldInfo = objectType.GetField(fieldName, DEFAULT_BINDING);
                // Checks the declared field type, not the runtime type of the value the field
                // holds.
                if (fieldInfo.FieldType.GetInterface(interfaceFullName) != null)
                {
                    results.Include(fieldInfo.Name);
                }
            }
            return results;
        }

        #endregion


        #region Diff


        /// <summary>
        /// Apply a state diff to internal state.
        /// </summary>
        /// <param name="customSerializerGroup"></param>
        /// <param name="diffGeneratorGroup"></param>
        /// <param name="baseInternalState"></param>
        /// <param name="diff"></param>
        /// <returns></returns>
        public static Dictionary<string, byte[]> ApplyStateChangesDiff(
            CustomSerializerGroup customSerializerGroup,
            DiffGeneratorGroup diffGeneratorGroup, 
            Dictionary<string, byte[]> baseInternalState,
            SynchronizationDiffUpdate diff)
        {
            // A new dictionary is built and baseInternalState is not modified. Only keys already
            // in the base state are visited, so an update for a field the base lacks is dropped.
            var updatedInternalState = new Dictionary<string, byte[]>();

            foreach (var nameToValuePair in baseInternalState)
            {
                var fieldName = nameToValuePair.Key;
                // A full update takes priority: when a field appears in both FullUpdates and
                // DiffUpdates, the diff is ignored.
                if (diff.FullUpdates.ContainsKey(fieldName))
                {
                    updatedInternalState[fieldName] = diff.FullUpdates[fieldName];
                    continue;
                }

                if (diff.DiffUpdates.ContainsKey(fieldName))
                {
                    // A partial update needs the live value, so the stored bytes are deserialized,
                    // the diff is applied, and the result is serialized back. A serializer or diff
                    // failure here propagates to the caller.
                    var value = customSerializerGroup.FromByteArray(baseInternalState[fieldName]);
                    var diffVal = diffGeneratorGroup.ApplyDiff(value, diff.DiffUpdates[fieldName]);
                    var updatedVal = customSerializerGroup.ToByteArray(diffVal);
                    updatedInternalState[fieldName] = updatedVal;
                    continue;
                }
                // DiffUpdates and Full updates don't contain this field, that means, for this field, nothing is changed. We fill in with the original value.
                updatedInternalState[fieldName] = nameToValuePair.Value;
            }
            return updatedInternalState;
        }

        /// <summary>
        /// Generate diff for an IEnumerable object.
        /// </summary>
        /// <param name="diffGenerator"></param>
        /// <param name="customSerializerGroup"></param>
        /// <param name="fromValue"></param>
        /// <param name="toValue"></param>
        /// <param name="result"></param>
        /// <returns>Returns False if diff can't be generated.</returns>
        public static bool GenerateDiffToIEnumerable<T>(IDiffGeneratorGroup diffGenerator, CustomSerializerGroup customSerializerGroup, T[] fromValue, T[] toValue, out byte[] result)
        {
            // Keys are indices into toValue. Only indices whose item changed, or that lie beyond
            // fromValue, get an entry. Items past toValue.Length are never recorded, because the
            // length written at the end tells the applier to drop them.
            var itemsDiff = new Dictionary<int, byte[]>();
            // Example: from [1,2,3] to [1,5]. Index 0 is equal and skipped, index 1 gets an entry,
            // and length 2 is written, so old index 2 disappears on apply.
            for (int i = 0; i < toValue.Length; i++)
            {
                T item2 = toValue[i];

                if (i < fromValue.Length)
                {
                    var item1 = fromValue[i];

                    // Unchanged indices get no entry, and the applier copies them from the base
                    // array.
                    if (object.Equals(item1, item2))
                        continue;

                    byte[] itemDiff;
                    // If GenerateDiff succeeds but returns null, no entry is written, and the
                    // applier keeps the old item at this index.
                    if (!object.Equals(item1, item2) && diffGenerator.GenerateDiff(item1, item2, out itemDiff))
                    {
                        if (itemDiff != null)
                        {
                            var diffBinaryInTuple = new List<byte>();
                            diffBinaryInTuple.Add(PARTIAL_FLAG_BYTE);
                            SerializeUtilsRawElement.SerializeBytes(ref diffBinaryInTuple, itemDiff);
                            itemsDiff[i] = diffBinaryInTuple.ToArray();
                        }
                    }
                    else
                    {
                        // The generator could not produce a diff, so the whole new item is sent.
                        var diffBinaryInTuple = new List<byte>();
                        diffBinaryInTuple.Add(FULL_FLAG_BYTE);
                        var serializedItem = customSerializerGroup.ToByteArray(item2);
                        SerializeUtilsRawElement.SerializeBytes(ref diffBinaryInTuple, serializedItem);
                        itemsDiff[i] = diffBinaryInTuple.ToArray();
                    }
                }
                else
                {
                    // An index past the old array has nothing to diff against, so it is always a
                    // full entry. The applier rejects partial entries at such indices.
                    List<byte> diffBinaryInTuple = new List<byte>();
                    diffBinaryInTuple.Add(FULL_FLAG_BYTE);
                    var serializedItem = customSerializerGroup.ToByteArray(item2);
                    SerializeUtilsRawElement.SerializeBytes(ref diffBinaryInTuple, serializedItem);
                    itemsDiff[i] = diffBinaryInTuple.ToArray();
                }
            }

            // Layout: the protobuf-serialized index map written with SerializeBytes, then the
            // Int32 new length. ApplyDiffToIEnumerable reads them back in this order. The method
            // always returns true.
            List<byte> diffBinary = new List<byte>();
            var itemsDiffBinary = ProtoSerializerUtils.ToByteArray(itemsDiff);
            SerializeUtilsRawElement.SerializeBytes(ref diffBinary, itemsDiffBinary);
            SerializeUtilsRawElement.SerializeInt32(ref diffBinary, toValue.Length);
            result = diffBinary.ToArray();
            return true;
        }

        /// <summary>
        /// Apply the diff to an IEnumerable object.
        /// </summary>
        /// <param name="diff"></param>
        /// <param name="fromValue"></param>
        /// <param name="diffGenerator"></param>
        /// <param name="customSerializerGroup"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T[] ApplyDiffToIEnumerable<T>(IDiffGeneratorGroup diffGenerator, CustomSerializerGroup customSerializerGroup, T[] fromValue, byte[] diff)
        {
            int offset = 0;
            var modificationData = SerializeUtilsRawElement.DeserializeBytes(diff, ref offset);
            // A null map is possible here and is treated below as no entries.
            var itemsDiff = (Dictionary<int, byte[]>)ProtoSerializerUtils.FromByteArray(typeof(Dictionary<int, byte[]>), modificationData);

            int lengthToDeserialize = SerializeUtilsRawElement.DeserializeInt32(diff, ref offset);
            // Every item beyond the length of the base array is carried in the diff.
            long maxLength = (long)fromValue.Length + (itemsDiff != null ? itemsDiff.Count : 0);
            // Example: base length 3 with 2 entries allows lengths from 0 to 5. A negative length,
            // or one larger than the entries could fill, is refused before allocating.
            if (lengthToDeserialize < 0 || lengthToDeserialize > maxLength)
            {
                throw new ArgumentException("The array length in the diff does not match the diff content.");
            }
            // A fresh array is built and fromValue is only read, so the caller's array is left
            // unchanged.
            var newValueArray = new T[lengthToDeserialize];

            for (int i = 0; i < newValueArray.Length; i++)
            {
                if (itemsDiff != null && itemsDiff.ContainsKey(i))
                {
                    var diffBinaryInTuple = itemsDiff[i];
                    if (diffBinaryInTuple == null || diffBinaryInTuple.Length == 0)
                    {
                        throw new ArgumentException("The diff contains an empty item entry.");
                    }
                    // Only a first byte of exactly 1 selects a partial diff. Every other value is
                    // decoded as a full item.
                    var diffTag = diffBinaryInTuple[0] == PARTIAL_FLAG_BYTE;
                    // Offset 1 skips the flag byte, so the payload written by SerializeBytes is
                    // read after it.
                    var diffInTupleOffset = 1;
                    var diffBinary = SerializeUtilsRawElement.DeserializeBytes(diffBinaryInTuple, ref diffInTupleOffset);

                    if (diffTag)
                    {
                        if (i >= fromValue.Length)
                        {
                            throw new ArgumentException("The diff contains a partial update for an item that does not exist.");
                        }
                        // A partial diff is applied to the base item at the same index, which is
                        // why that index must exist in fromValue.
                        newValueArray[i] = (T)diffGenerator.ApplyDiff(fromValue[i], diffBinary);
                    }
                    else
                        newValueArray[i] = (T)customSerializerGroup.FromByteArray(diffBinary);
                }
                else
                {
                    // With no entry, the item must come from the base. An index past it has no
                    // source, so the diff is refused.
                    if (i >= fromValue.Length)
                    {
                        throw new ArgumentException("The diff is missing an item beyond the length of the base array.");
                    }
                    newValueArray[i] = fromValue[i];
                }
            }
            return newValueArray;
        }
        
        /// <summary>
        /// Generate diff between two dictionaries.
        /// </summary>
        /// <param name="diffGenerator"></param>
        /// <param name="customSerializerGroup"></param>
        /// <param name="items1"></param>
        /// <param name="items2"></param>
        /// <param name="itemsDiffBinary"></param>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="T1"></typeparam>
        /// <returns></returns>
        public static bool GenerateDiffForDictionary<T, T1>(IDiffGeneratorGroup diffGenerator, CustomSerializerGroup customSerializerGroup, IDictionary<T, T1> items1, IDictionary<T, T1> items2, out byte[] itemsDiffBinary)
        {
            // Keys and values are serialized to byte[] so the three sets can go through protobuf
            // whatever T and T1 are. Additions hold full values without a flag byte, while
            // modifications hold flagged entries.
            var itemAddition = new Dictionary<byte[], byte[]>();
            var itemModification = new Dictionary<byte[], byte[]>();
            var itemRemoval = new List<byte[]>();

            // The first pass over items2 finds added keys and changed values. Keys whose values
            // are equal produce nothing.
            foreach (var item2Key in items2.Keys)
            {
                if (!items1.ContainsKey(item2Key))
                {
                    var serializedKey = customSerializerGroup.ToByteArray(item2Key);
                    itemAddition[serializedKey] = customSerializerGroup.ToByteArray(items2[item2Key]);
                }
                else
                {
                    if (!object.Equals(items1[item2Key], items2[item2Key]))
                    {
                        byte[] tmpDiff;
                        // A null diff from a successful GenerateDiff means no modification entry
                        // is written, so the applier keeps the old value.
                        if (diffGenerator.GenerateDiff(items1[item2Key], items2[item2Key], out tmpDiff))
                        {
                            if (tmpDiff != null)
                            {
                                var diffBinaryInTuple = new List<byte>();
                                diffBinaryInTuple.Add(PARTIAL_FLAG_BYTE);
                                SerializeUtilsRawElement.SerializeBytes(ref diffBinaryInTuple, tmpDiff);
                                var serializedKey = customSerializerGroup.ToByteArray(item2Key);
                                byte[] value = diffBinaryInTuple.ToArray();
                                itemModification[serializedKey] = value;
                            }
                        }
                        else
                        {
                            // With no diff available, the full new value is sent, marked with
                            // FULL_FLAG_BYTE so the applier can tell it from a partial diff.
                            var diffBinaryInTuple = new List<byte>();
                            diffBinaryInTuple.Add(FULL_FLAG_BYTE);
                            var itemSerialized = customSerializerGroup.ToByteArray(items2[item2Key]);
                            SerializeUtilsRawElement.SerializeBytes(ref diffBinaryInTuple, itemSerialized);
                            
                            var serializedKey = customSerializerGroup.ToByteArray(item2Key);
                            byte[] value = diffBinaryInTuple.ToArray();
                            itemModification[serializedKey] = value;
                        }
                    }
                }
            }

            // The second pass over items1 records keys that are missing from items2 as removals.
            // Only the key is sent.
            foreach (var item1Key in items1.Keys)
            {
                if (!items2.ContainsKey(item1Key))
                {
                    var serializedKey = customSerializerGroup.ToByteArray(item1Key);
                    itemRemoval.Add(serializedKey);
                }
            }

            var itemAdditionSerialized = ProtoSerializerUtils.ToByteArray(itemAddition);
            var itemModificationSerialized = ProtoSerializerUtils.ToByteArray(itemModification);
            var itemRemovalSerialized = ProtoSerializerUtils.ToByteArray(itemRemoval);

            // The three segments are concatenated in the order additions, modifications, removals,
            // and ApplyDiffToDictionary reads them in that order. The method always returns true.
            var diffBinary = new List<byte>();
            SerializeUtilsRawElement.SerializeBytes(ref diffBinary, itemAdditionSerialized);
            SerializeUtilsRawElement.SerializeBytes(ref diffBinary, itemModificationSerialized);
            SerializeUtilsRawElement.SerializeBytes(ref diffBinary, itemRemovalSerialized);

            itemsDiffBinary = diffBinary.ToArray();
            return true;
        }

        /// <summary>
        /// Apply the diff to IDictionary object.
        /// </summary>
        /// <param name="diffGenerator"></param>
        /// <param name="customSerializerGroup"></param>
        /// <param name="fromValue"></param>
        /// <param name="diff"></param>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="T2"></typeparam>
        /// <returns></returns>
        public static Dictionary<T, T2> ApplyDiffToDictionary<T, T2>(IDiffGeneratorGroup diffGenerator, CustomSerializerGroup customSerializerGroup, Dictionary<T, T2> fromValue, byte[] diff)
        {
            int offset = 0;
            // The segments must be read in the order GenerateDiffForDictionary wrote them, with
            // offset advancing through diff each time.
            var itemAdditionBinary = SerializeUtilsRawElement.DeserializeBytes(diff, ref offset);
            var itemModificationBinary = SerializeUtilsRawElement.DeserializeBytes(diff, ref offset);
            var itemRemovalBinary = SerializeUtilsRawElement.DeserializeBytes(diff, ref offset);
            var itemAddition = (Dictionary<byte[], byte[]>)ProtoSerializerUtils.FromByteArray(typeof(Dictionary<byte[], byte[]>), itemAdditionBinary);
            var itemModification = (Dictionary<byte[], byte[]>)ProtoSerializerUtils.FromByteArray(typeof(Dictionary<byte[], byte[]>), itemModificationBinary);
            var itemRemoval = (List<byte[]>)ProtoSerializerUtils.FromByteArray(typeof(List<byte[]>), itemRemovalBinary);

            // This copies the entries of fromValue, so the caller's dictionary is left unchanged.
            // The copy keeps the key comparer of fromValue.
            var newValueMap = new Dictionary<T, T2>(fromValue, fromValue.Comparer);
            // Each segment may deserialize to null and is then skipped.
            if (itemAddition != null)
            {
                foreach (var itemAdditionKey in itemAddition.Keys)
                {
                    // Addition values carry no flag byte and are always full values.
                    var key = (T)customSerializerGroup.FromByteArray(itemAdditionKey);
                    var val = (T2)customSerializerGroup.FromByteArray(itemAddition[itemAdditionKey]);
                    newValueMap[key] = val;
                }
            }
            if (itemModification != null)
            {
                foreach (var itemModificationKey in itemModification.Keys)
                {
                    var key = (T)customSerializerGroup.FromByteArray(itemModificationKey);

                    var diffBinaryInTuple = itemModification[itemModificationKey];
                    // Unlike the array path, entries here are not checked for length, so the first
                    // byte is read directly.
                    var diffTag = diffBinaryInTuple[0] == PARTIAL_FLAG_BYTE;
                    var diffInTupleOffset = 1;
                    var diffBinary = SerializeUtilsRawElement.DeserializeBytes(diffBinaryInTuple, ref diffInTupleOffset);

                    if (diffTag)
                        newValueMap[key] = (T2)diffGenerator.ApplyDiff(fromValue[key], diffBinary);
                    else
                        newValueMap[key] = (T2)customSerializerGroup.FromByteArray(diffBinary);
                }
            }
            // Removals run last, so a key that is both added or modified and removed ends up
            // absent.
            if (itemRemoval != null)
            {
                foreach (var keyInBinary in itemRemoval)
                {
                    var key = (T)customSerializerGroup.FromByteArray(keyInBinary);

                    // Removing a key that is not present is ignored.
                    if (newValueMap.ContainsKey(key))
                        newValueMap.Remove(key);
                }
            }
            return newValueMap;
        }

        #endregion

    }
}

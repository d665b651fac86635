/*
 * Serializes and deserializes objects through one registered serializer. It keeps a two-way table
 * between UInt16 symbols and types, plus each type's latest version, its serialize and deserialize
 * delegates and an optional upgrader. ToByteArray writes an optional header (the serializer's
 * HeaderMarker, then symbol and version), then a null flag byte for reference types, then the
 * content. FromByteArray takes symbol and version from that header or from the caller, upgrades
 * older data before deserializing, and rejects newer data. The generic collection helpers encode
 * nested elements by calling back into the owning CustomSerializerGroup, so elements handled by
 * any engine in the group can be nested.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Utils;
using R3.Avalanche.Types;

namespace ObjectSynchronization
{
    public class CustomSerializerEngine
    {
        private ISharedObjectCustomSerializer customSerializer;
        /// <summary>
        /// Group used for nested elements; groupSerialize and groupDeserialize throw
        /// ArgumentException if it is null.
        /// </summary>
        private CustomSerializerGroup customSerializerGroup;

        public byte[] HeaderMarker { get { return customSerializer.HeaderMarker; } }

        /// <summary>
        /// Maps a symbol read from the stream back to its type; registering the same symbol again
        /// overwrites the entry.
        /// </summary>
        private readonly Dictionary<UInt16, Type> symbolPerType = new Dictionary<UInt16, Type>();
        /// <summary>
        /// Maps a type to its registration; used directly when writing, and after the symbol lookup
        /// when reading.
        /// </summary>
        private readonly Dictionary<Type, TypeData> typePerSymbol = new Dictionary<Type, TypeData>();

        public CustomSerializerEngine(ISharedObjectCustomSerializer customSerializer, CustomSerializerGroup customSerializerGroup)
        {
            this.customSerializer = customSerializer;
            this.customSerializerGroup = customSerializerGroup;

            // Runs after both fields are set, so the serializer can already call back into this
            // engine, for instance through RegisterSymbol or HeaderMarker.
            this.customSerializer.Initialise (this, customSerializerGroup);
        }

        /// <summary>
        /// Nested values written through this keep their own header, so groupDeserializeWithHeader
        /// can read them back without knowing their type in advance.
        /// </summary>
        protected SerializerDelegate groupSerializeWithHeader
        {
            get { return (Type objectType, object objValue) => groupSerialize(objectType, objValue, true); }
        }

        /// <summary>
        /// Writes nested values without a header, so the reader must supply the element type to
        /// recover symbol and version, as groupDeserializerDelegate does.
        /// </summary>
        public SerializerDelegate GroupSerializeWithoutHeader
        {
            get { return (Type objectType, object objValue) => groupSerialize(objectType, objValue, false); }
        }

        private byte[] groupSerialize(Type objectType, object objValue, bool outputHeader)
        {
            if (customSerializerGroup == null)
            {
                throw new ArgumentException("customSerializerGroup hasn't been set");
            }
            return customSerializerGroup.ToByteArray(objectType, objValue, outputHeader);
        }

        protected R3.Avalanche.Utils.DeserializerDelegate groupDeserializeWithHeader
        {
            get { return deserializeWithHeader; }
        }

        protected object groupDeserialize (byte[] binValue, byte[] headers, UInt16? symbolType, UInt16? fromVersion, ref int offset)
        {
            if (customSerializerGroup == null)
            {
                throw new ArgumentException("customSerializerGroup hasn't been set");
            }
            return customSerializerGroup.FromByteArray(binValue, headers, symbolType, fromVersion, ref offset);
        }

        /// <summary>
        /// Reads a headerless value of a known type. The group looks up which engine handles the
        /// type, yielding its header marker, symbol and latest version. It then dispatches to that
        /// engine as if those header fields had been read from the stream. For a type no engine
        /// registers, the group hands back the primitives header with symbol 0 and version 0.
        /// </summary>
        public object groupDeserializerDelegate(Type type, byte[] binValue, ref int offset)
        {
            byte[] headers;
            UInt16 symbolType;
            UInt16 fromVersion;
            customSerializerGroup.GetHandlerForType(type, out headers, out symbolType, out fromVersion);
            return groupDeserialize(binValue, headers, symbolType, fromVersion, ref offset);
        }

        /// <summary>
        /// Registering a type again replaces its TypeData; a symbol that type had before still maps
        /// to it in symbolPerType. The TypeData constructor throws if serialize or deserialize is
        /// null.
        /// </summary>
        public void RegisterSymbol(UInt16 symbol, Type type, UInt16 latestVersion, InternalCustomSerializer serialize, InternalCustomDeserializer deserialize, InternalCustomUpgrader upgrader)
        {

            symbolPerType[symbol] = type;
            typePerSymbol[type] = new TypeData(symbol, latestVersion, serialize, deserialize, upgrader);
        }

        /// <summary>
        /// Appends the encoding of objValue to resultList; writing nothing marks a null reference,
        /// and serialize rejects it for value types.
        /// </summary>
        public delegate void InternalCustomSerializer(ref List<byte> resultList, object objValue);

        /// <summary>
        /// Reads one value starting at offset and advances offset past the bytes it consumed, so
        /// the next field is read from the right place.
        /// </summary>
        public delegate void InternalCustomDeserializer(byte[] binValue, ref int offset, Type type, out object result);

        /// <summary>
        /// Reads data written at fromVersion from binValue at offset, advancing offset past it, and
        /// outputs a standalone array in the latest format, which FromByteArray reads from position
        /// 0.
        /// </summary>
        public delegate void InternalCustomUpgrader(byte[] binValue, ref int offset, Type type, int fromVersion, out byte[] nextBinValue);

        /// <summary>
        /// Returns false only for null input; otherwise it returns true with the value, or throws.
        /// When symbolType is given, fromVersion must be given too, since its Value is read.
        /// </summary>
        public bool FromByteArray(byte[] binValue, out object result, UInt16? symbolType, UInt16? fromVersion, ref int offset)
        {
            if (binValue == null)
            {
                result = null;
                return false;
            }

            UInt16 symbol;
            UInt16 version;

            // Header
            if (symbolType != null)
            {
                symbol = symbolType.Value;
                version = fromVersion.Value;
            }
            else
            {
                // Skips the marker without checking it, because the group has already matched it
                // at this offset. Example: with a 2-byte marker at offset 0, the symbol is read
                // from bytes 2-3 and the version from bytes 4-5, leaving offset at 6.
                offset += HeaderMarker.Length;
                symbol = SerializeUtilsRawElement.DeserializeUInt16(binValue, ref offset);
                version = SerializeUtilsRawElement.DeserializeUInt16(binValue, ref offset);
            }

            // An unknown symbol calls Devel.DebuggerBreak, and the dictionary lookup below then
            // throws KeyNotFoundException.
            if (!symbolPerType.ContainsKey (symbol))
            {
                Devel.DebuggerBreak();
            }
            Type type = symbolPerType[symbol];

            // Reference types carry one flag byte before their content; 1 means null and no
            // content follows, matching what serialize writes.
            if (!type.IsValueType)
            {
                byte nullVal = binValue[offset++];
                if (nullVal == 1)
                {
                    result = null;
                    return true;
                }
            }

            var typeData = typePerSymbol[type];

            // Data written with a newer version than this registration's latest can't be read.
            if (typeData.LatestVersion < version)
            {
                Devel.DebuggerBreak();
                throw new ArgumentException("Can't deserialize newer version of data.");
            }
            else if (typeData.LatestVersion > version)
            {
                if (typeData.UpgraderToLatestVersion == null)
                {
                    Devel.DebuggerBreak();
                    throw new ArgumentException("There's no upgrader registered.");
                }

                // The upgrader consumes the old bytes from binValue and advances offset, while the
                // upgraded copy is read from its own position 0. The caller's offset therefore
                // ends just after the old encoding.
                byte[] newBinValue;
                typeData.UpgraderToLatestVersion (binValue, ref offset, type, version, out newBinValue);

                int newOffset = 0;
                typeData.Deserialize (newBinValue, ref newOffset, symbolPerType[symbol], out result);
            }
            else
            {
                typeData.Deserialize (binValue, ref offset, symbolPerType[symbol], out result);
            }

            return true;
        }

        /// <summary>
        /// Takes the type from obj when none is given and maps it through the serializer's alias.
        /// Returns false when this engine has no registration for it, so the group can try the next
        /// engine. forceUseUnhandledSerializer swaps the lookup type for
        /// PrimitivesCustomSerializer.UNHANDLED_TYPE while still passing the original obj.
        /// </summary>
        internal bool InternalToByteArray(Type objectType, object obj, out byte[] result, bool outputHeader, bool forceUseUnhandledSerializer)
        {
            // Without either an object or a type there is nothing to pick a registration from.
            if (obj == null && objectType == null)
            {
                result = null;
                return false;
            }

            if (objectType == null)
            {
                objectType = obj.GetType();
            }
            Type aliasType = customSerializer.GetAliasType(objectType);
            if (aliasType != null)
            {
                objectType = aliasType;
            }

            Type recType = objectType;
            if (forceUseUnhandledSerializer)
            {
                recType = PrimitivesCustomSerializer.UNHANDLED_TYPE;
            }
            if (!typePerSymbol.ContainsKey(recType))
            {
                result = null;
                return false;
            }
            else
            {
                var typeData = typePerSymbol[recType];
                var resultList = serialize(recType, typeData, obj, outputHeader);
                result = resultList.ToArray();
                return true;
            }
        }

        public bool ToByteArray(Type objectType, object obj, out byte[]result, bool outputHeader)
        {
            return InternalToByteArray(objectType, obj, out result, outputHeader, false);
        }

        /// <summary>
        /// Applies the same alias mapping as InternalToByteArray, so readers and writers agree on
        /// symbol and version; returns false with zeros when the type isn't registered here.
        /// </summary>
        public bool GetHandlerForType(Type type, out UInt16 symbolType, out UInt16 latestVersion)
        {
            Type aliasType = customSerializer.GetAliasType(type);
            if (aliasType != null)
            {
                type = aliasType;
            }

            if (typePerSymbol.ContainsKey(type))
            {
                var typeData = typePerSymbol[type];
                symbolType = typeData.Symbol;
                latestVersion = typeData.LatestVersion;
                return true;
            }

            symbolType = 0;
            latestVersion = 0;
            return false;
        }

        /// <summary>
        /// Builds header, null flag and content in that order, mirroring FromByteArray. Example: a
        /// registered reference type with a null value gives the header bytes, then a single 1, and
        /// no content.
        /// </summary>
        private List<byte> serialize(Type type, TypeData typeData, object objValue, bool outputHeader)
        {
            var resultList = new List<byte>();
            if (outputHeader)
            {
                resultList.AddRange(HeaderMarker);
                SerializeUtilsRawElement.SerializeUInt16(ref resultList, typeData.Symbol);
                SerializeUtilsRawElement.SerializeUInt16(ref resultList, typeData.LatestVersion);
            }
                
            var content = new List<byte> ();
            if (objValue != null)
            {
                typeData.Serialize (ref content, objValue);
            }

            // Zero content bytes is the only null signal, so a non-null reference value whose
            // serializer writes nothing reads back as null.
            bool nullValue = (content.Count == 0);

            if (type.IsValueType && nullValue)
            {
                throw new ArgumentException("Fatal error: Value type is serialized to zero bytes data.");
            }

            if (!type.IsValueType)
            {
                byte isNull = (byte)(nullValue ? 1 : 0);
                resultList.Add(isNull);
            }

            resultList.AddRange (content);

            return resultList;
        }

        /// <summary>
        /// Elements are written without their own header; deserializeEnumerable reads them back
        /// through groupDeserializerDelegate, which recovers each element's handler from T.
        /// </summary>
        protected void serializeEnumerable<T>(ref List<byte> resultList, IEnumerable<T> objValue)
        {
            SerializeUtilsRawElement.SerializeEnumerable<T>(ref resultList, objValue, GroupSerializeWithoutHeader);
        }

        protected void deserializeEnumerable<T>(byte[] binValue, ref int offset, Type type, out T[] result)
        {
            result = SerializeUtilsRawElement.DeserializeEnumerable<T>(binValue, ref offset, groupDeserializerDelegate);
        }

        /// <summary>
        /// Arrays, lists and sets share one encoding and differ only in the collection built when
        /// reading; the cast throws InvalidCastException if objValue isn't an IEnumerable&lt;T&gt;.
        /// </summary>
        public void serializeArray<T>(ref List<byte> resultList, object objValue)
        {
            this.serializeEnumerable<T>(ref resultList, (IEnumerable<T>)objValue);
        }

        public void deserializeArray<T>(byte[] binValue, ref int offset, Type type, out object result)
        {
            this.deserializeEnumerable<T>(binValue, ref offset, type, out T[] resultArr);
            result = resultArr;
        }

        public void SerializeDictionary<T, U>(ref List<byte> resultList, object objValue)
        {
            SerializerDelegate serializer = GroupSerializeWithoutHeader;
            SerializeUtilsRawElement.SerializeDictionary<T, U>(ref resultList, (Dictionary<T, U>)objValue, serializer);
        }

        public void DeserializeDictionary<T, U>(byte[] binValue, ref int offset, Type type, out object result)
        {
            result = SerializeUtilsRawElement.DeserializeDictionary<T, U>(binValue, ref offset, groupDeserializerDelegate);
        }

        public void SerializeList<T>(ref List<byte> resultList, object objValue)
        {
            this.serializeEnumerable<T>(ref resultList, (IEnumerable<T>)objValue);
        }

        /// <summary>
        /// Lists and sets are first read as arrays and then copied into the target collection.
        /// </summary>
        public void DeserializeList<T>(byte[] binValue, ref int offset, Type type, out object result)
        {
            this.deserializeEnumerable<T>(binValue, ref offset, type, out T[] resultArr);
            result = new List<T> (resultArr);
        }

        public void DerializeSet<T>(ref List<byte> resultList, object objValue)
        {
            this.serializeEnumerable<T>(ref resultList, (IEnumerable<T>)objValue);
        }

        public void DeserializeSet<T>(byte[] binValue, ref int offset, Type type, out object result)
        {
            this.deserializeEnumerable<T>(binValue, ref offset, type, out T[] resultArr);
            result = new Set<T> (resultArr);
        }

        /// <summary>
        /// Key and value are each written with a full header. DeserializeKeyValuePair therefore
        /// reads them through deserializeWithHeader, which ignores the requested type and takes
        /// symbol and version from the stream.
        /// </summary>
        public void SerializeKeyValuePair<T, U>(ref List<byte> resultList, object objValue)
        {
            SerializeUtilsRawElement.SerializeKeyValuePair<T, U>(ref resultList, (KeyValuePair<T, U>)objValue, groupSerializeWithHeader);
        }

        public void DeserializeKeyValuePair<T, U>(byte[] binValue, ref int offset, Type type, out object result)
        {
            result = SerializeUtilsRawElement.DeserializeKeyValuePair<T, U>(binValue, ref offset, groupDeserializeWithHeader);
        }

        /// <summary>
        /// The shared collections encode themselves; this engine only supplies the headerless group
        /// delegates for their elements.
        /// </summary>
        public void DeserializeSyncList<T>(byte[] binValue, ref int offset, Type type, out object result)
        {
            result = SharedList<T>.CustomDeserialize(binValue, ref offset, groupDeserializerDelegate);
        }

        public void SerializeSyncList<T>(ref List<byte> resultList, object objValue)
        {
            ((SharedList<T>)objValue).CustomSerialize(ref resultList, GroupSerializeWithoutHeader);
        }

        public void DeserializeSyncSet<T>(byte[] binValue, ref int offset, Type type, out object result)
        {
            result = SharedSet<T>.CustomDeserialize(binValue, ref offset, groupDeserializerDelegate);
        }

        public void SerializeSyncSet<T>(ref List<byte> resultList, object objValue)
        {
            ((SharedSet<T>)objValue).CustomSerialize(ref resultList, GroupSerializeWithoutHeader);
        }

        public void DeserializeSyncArray<T>(byte[] binValue, ref int offset, Type type, out object result)
        {
            result = SharedArray<T>.CustomDeserialize(binValue, ref offset, groupDeserializerDelegate);
        }

        public void SerializeSyncArray<T>(ref List<byte> resultList, object objValue)
        {
            ((SharedArray<T>)objValue).CustomSerialize(ref resultList, GroupSerializeWithoutHeader);
        }

        public void SerializeSyncDictionary<T, U>(ref List<byte> resultList, object objValue)
        {
            ((SharedDictionary<T, U>)objValue).CustomSerialize(ref resultList, GroupSerializeWithoutHeader);
        }

        public void DeserializeSyncDictionary<T, U>(byte[] binValue, ref int offset, Type type, out object result)
        {
            result = SharedDictionary<T, U>.CustomDeserialize(binValue, ref offset, groupDeserializerDelegate);
        }

        /// <summary>
        /// Throws ArgumentException instead of returning null for an unknown symbol.
        /// </summary>
        public Type GetTypeForSymbol(ushort symbol)
        {
            if (symbolPerType.ContainsKey(symbol))
            {
                return symbolPerType[symbol];
            }
            else
            {
                throw new ArgumentException("Unknown type for the given symbol");
            }
        }

        /// <summary>
        /// Fixed registration of one type; the upgrader may be null, in which case data of older
        /// versions can't be read.
        /// </summary>
        class TypeData
        {
            public readonly UInt16 Symbol;
            public readonly UInt16 LatestVersion;
            public readonly InternalCustomSerializer Serialize;
            public readonly InternalCustomDeserializer Deserialize;
            public readonly InternalCustomUpgrader UpgraderToLatestVersion;
                
            public TypeData(UInt16 symbol, UInt16 latestVersion, InternalCustomSerializer serialize, InternalCustomDeserializer deserialize, InternalCustomUpgrader upgrader)
            {
                if (serialize == null || deserialize == null)
                {
                    throw new ArgumentException("One of the argument to the constructor is null.");
                }

                this.Symbol = symbol;
                this.LatestVersion = latestVersion;
                this.Serialize = serialize;
                this.Deserialize = deserialize;
                this.UpgraderToLatestVersion = upgrader;
            }
        }

        /// <summary>
        /// Passing no headers makes the group choose the engine by matching a HeaderMarker in
        /// binValue at offset.
        /// </summary>
        private object deserializeWithHeader(Type type, byte[] binValue, ref int offset)
        {
            return groupDeserialize(binValue, null, null, null, ref offset);
        }
    }

}

/*
 * Serializes any object implementing IGenericCustomSerializable under one engine symbol by writing
 * a compact description of its runtime type before the object's own body. The four shared generic
 * collections get one-byte type codes, and their type arguments are written recursively. Any other
 * type is written as its handler descriptor from the serializer group, followed by its
 * assembly-qualified name when the primitives serializer reports it as unhandled. On read, the
 * type is rebuilt from that description and its static CustomDeserialize is called by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using R3.Avalanche.Utils;
using System.Reflection;
namespace ObjectSynchronization
{
    public class SyncGenericCustomSerializer : ISharedObjectCustomSerializer
    {
        private static readonly Type GENERIC_CUSTOM_SERIALIZABLE_TYPE = typeof(IGenericCustomSerializable);
        private static readonly string GENERIC_CUSTOM_SERIALIZABLE_TYPE_FULL_NAME = GENERIC_CUSTOM_SERIALIZABLE_TYPE.FullName;
        public static readonly byte[] HEADER = Encoding.UTF8.GetBytes("AG");
        /// <summary>
        /// Type codes written as the first byte of each type description; 0 marks a type described
        /// through the serializer group rather than one of the four registered generic definitions.
        /// </summary>
        private const byte OTHER_TYPE_CODE = 0;
        private const byte ISYNC_LIST_TYPE_CODE = 1;
        private const byte ISYNC_ARRAY_TYPE_CODE = 2;
        private const byte ISYNC_DICTIONARY_TYPE_CODE = 3;
        private const byte ISYNC_SET_TYPE_CODE = 4;
        private CustomSerializerGroup customSerializerGroup;
        private CustomSerializerEngine customSerializerEngine;
        /// <summary>
        /// Two-way maps between generic type definitions and codes, filled by the constructor;
        /// definitions are keyed by FullName because convertTypeToTypeCode looks them up that way.
        /// </summary>
        private Dictionary<string, byte> fullNameToTypeCode = new Dictionary<string, byte>();
        private Dictionary<byte, Type> typeCodeToType = new Dictionary<byte, Type>();

        public SyncGenericCustomSerializer()
        {
            // A closed type with int arguments serves only to reach the open generic definition,
            // so each code covers every element type.
            registerTypeCode(typeof(SharedList<int>).GetGenericTypeDefinition(), ISYNC_LIST_TYPE_CODE);
            registerTypeCode(typeof(SharedArray<int>).GetGenericTypeDefinition(), ISYNC_ARRAY_TYPE_CODE);
            registerTypeCode(typeof(SharedSet<int>).GetGenericTypeDefinition(), ISYNC_SET_TYPE_CODE);
            registerTypeCode(typeof(SharedDictionary<int, int>).GetGenericTypeDefinition(), ISYNC_DICTIONARY_TYPE_CODE);
        }
        private void registerTypeCode(Type type, byte code)
        {
            fullNameToTypeCode[type.FullName] = code;
            typeCodeToType[code] = type;
        }
        public byte[] HeaderMarker
        {
            get
            {
                return HEADER;
            }
        }

        /// <summary>
        /// Registers a single symbol and must run before serializing, because the handlers read the
        /// stored engine and group.
        /// </summary>
        public void Initialise(CustomSerializerEngine customSerializerEngine, CustomSerializerGroup customSerializerGroup)
        {
            this.customSerializerGroup = customSerializerGroup;
            this.customSerializerEngine = customSerializerEngine;
            ushort symbol = 0;
            customSerializerEngine.RegisterSymbol(
                symbol++,
                GENERIC_CUSTOM_SERIALIZABLE_TYPE,
                0,
                serializeGenericCustom,
                deserializeGenericCustom,
                null
            );
        }
        /// <summary>
        /// Writes the type description first and the object's body after it, the order in which
        /// deserializeGenericCustom reads them.
        /// </summary>
        private void serializeGenericCustom(ref List<byte> resultList, object objValue)
        {
            serializeGenericType(ref resultList, objValue.GetType());
            ((IGenericCustomSerializable)objValue).CustomSerialize(ref resultList, customSerializerEngine.GroupSerializeWithoutHeader);
        }
        private void deserializeGenericCustom(byte[] binValue, ref int offset, Type type, out object result)
        {
            Type valueType = deserializeGenericType(binValue, ref offset);
            if (!GENERIC_CUSTOM_SERIALIZABLE_TYPE.IsAssignableFrom(valueType))
            {
                throw new ArgumentException("Type " + valueType + " does not implement " + GENERIC_CUSTOM_SERIALIZABLE_TYPE_FULL_NAME);
            }
            MethodInfo methodInfo = valueType.GetMethod(
                "CustomDeserialize",
                BindingFlags.Public | BindingFlags.Static,
                null,
                new Type[] { typeof(byte[]), typeof(int).MakeByRefType(), typeof(DeserializerDelegate) },
                null);
            if (methodInfo == null)
            {
                throw new ArgumentException("Methods CustomDeserialize(byte[], ref int, DeserializerDelegate) is not found on type " + valueType);
            }
            // The offset value travels in the array; Invoke writes the by-ref result back into
            // parameterArray[1], which is why offset is copied out after the call.
            object[] parameterArray = new List<object>
            {
                binValue,
                offset,
                new DeserializerDelegate(this.customSerializerEngine.groupDeserializerDelegate)
            }.ToArray();
            result = methodInfo.Invoke(null, parameterArray);
            offset = (int)parameterArray[1];
        }
        /// <summary>
        /// Example: SharedDictionary&lt;string, SharedList&lt;int&gt;&gt; becomes 3, then 0 with
        /// the descriptor for string, then 1, then 0 with the descriptor for int.
        /// </summary>
        private void serializeGenericType(ref List<byte> resultList, Type type)
        {
            byte typeCode = convertTypeToTypeCode(type);
            resultList.Add(typeCode);
            Type[] genericParamTypes = type.GetGenericArguments();
            switch (typeCode)
            {
                case OTHER_TYPE_CODE:
                    serializeOtherType(ref resultList, type);
                    break;
                case ISYNC_LIST_TYPE_CODE:
                case ISYNC_ARRAY_TYPE_CODE:
                case ISYNC_SET_TYPE_CODE:
                    serializeGenericType(ref resultList, genericParamTypes[0]);
                    break;
                case ISYNC_DICTIONARY_TYPE_CODE:
                    serializeGenericType(ref resultList, genericParamTypes[0]);
                    serializeGenericType(ref resultList, genericParamTypes[1]);
                    break;
                default:
                    throw new ArgumentException("Can't serialize type with typecode " + typeCode);
            }
        }
        /// <summary>
        /// Mirrors serializeGenericType: it consumes the code byte and any nested descriptions,
        /// then closes the registered open definition over the decoded arguments.
        /// </summary>
        private Type deserializeGenericType(byte[] binValue, ref int offset)
        {
            Type valueType1 = null;
            Type valueType2 = null;
            byte typeCode = binValue[offset++];
            switch (typeCode)
            {
                case OTHER_TYPE_CODE:
                    return deserializeInternalType(binValue, ref offset);
                case ISYNC_LIST_TYPE_CODE:
                case ISYNC_ARRAY_TYPE_CODE:
                case ISYNC_SET_TYPE_CODE:
                    valueType1 = deserializeGenericType(binValue, ref offset);
                    return typeCodeToType[typeCode].MakeGenericType(new Type[] { valueType1 });
                case ISYNC_DICTIONARY_TYPE_CODE:
                    valueType1 = deserializeGenericType(binValue, ref offset);
                    valueType2 = deserializeGenericType(binValue, ref offset);
                    return typeCodeToType[typeCode].MakeGenericType(new Type[] { valueType1, valueType2 });
                default:
                    throw new ArgumentException("Can't deserialize type with typecode " + typeCode);
            }
        }
        /// <summary>
        /// Writes the variant identifier, group and index from GetHandlerForType. The type name
        /// follows only when IsUnhandledType is true, and deserializeInternalType checks the same
        /// condition to know whether to read it.
        /// </summary>
        private void serializeOtherType(ref List<byte> resultList, Type type)
        {
            byte[] variantTypeIdentifier;
            ushort serializerGroup;
            ushort serializerInternalIndex;
            customSerializerGroup.GetHandlerForType(type, out variantTypeIdentifier, out serializerGroup, out serializerInternalIndex);
            SerializeUtilsRawElement.SerializeBytes(ref resultList, variantTypeIdentifier);
            SerializeUtilsRawElement.SerializeUInt16(ref resultList, serializerGroup);
            SerializeUtilsRawElement.SerializeUInt16(ref resultList, serializerInternalIndex);
            if (PrimitivesCustomSerializer.IsUnhandledType(variantTypeIdentifier, serializerGroup))
            {
                byte[] unhandledTypeBinary = serializeUnhandledTypeInfo(type);
                SerializeUtilsRawElement.SerializeBytes(ref resultList, unhandledTypeBinary);
            }
        }
        private Type deserializeInternalType(byte[] binValue, ref int offset)
        {
            byte[] variantTypeIdentifier = SerializeUtilsRawElement.DeserializeBytes(binValue, ref offset);
            ushort serializerGroup = SerializeUtilsRawElement.DeserializeUInt16(binValue, ref offset);
            ushort serializerInternalIndex = SerializeUtilsRawElement.DeserializeUInt16(binValue, ref offset);
            if (PrimitivesCustomSerializer.IsUnhandledType(variantTypeIdentifier, serializerGroup))
            {
                return deserializeUnhandledTypeInfo(SerializeUtilsRawElement.DeserializeBytes(binValue, ref offset));
            }
            else
            {
                // Handled types are looked up by identifier and group; the internal index is read
                // only to move the offset past it.
                return customSerializerGroup.GetTypeForSymbol(variantTypeIdentifier, serializerGroup);
            }
        }
        private static byte[] serializeUnhandledTypeInfo(Type type)
        {
            string typeNameInfo = type.AssemblyQualifiedName;
            return Encoding.UTF8.GetBytes(typeNameInfo);
        }
        /// <summary>
        /// Both a lookup exception, which is logged, and a null result end in the same
        /// ArgumentException naming the type string.
        /// </summary>
        private static Type deserializeUnhandledTypeInfo(byte[] unhandledTypeBinary)
        {
            string typeNameInfo = Encoding.UTF8.GetString(unhandledTypeBinary);
            try
            {
                Type type = TypeResolutionCache.GetType(typeNameInfo);
                if (type != null)
                {
                    return type;
                }
            }
            catch (Exception ex)
            {
                Devel.CriticalWriteException(ex);
            }
            throw new ArgumentException("Can't resolve type " + typeNameInfo);
        }
        /// <summary>
        /// Any implementer of the interface must be a constructed generic whose definition is one
        /// of the four registered. A non-generic implementer makes GetGenericTypeDefinition throw,
        /// and any other generic definition gets the fatal-error exception.
        /// </summary>
        private byte convertTypeToTypeCode(Type type)
        {
            Type internalType = getInternalHandlerType(type);
            if (internalType != null)
            {
                string fullName = type.GetGenericTypeDefinition().FullName;
                if (this.fullNameToTypeCode.ContainsKey(fullName))
                {
                    return this.fullNameToTypeCode[fullName];
                }
                else
                {
                    throw new ArgumentException("Fatal Error converting type to type code");
                }
            }
            return OTHER_TYPE_CODE;
        }
        private static Type getInternalHandlerType(Type type)
        {
            return type.GetInterface(GENERIC_CUSTOM_SERIALIZABLE_TYPE_FULL_NAME);
        }
        /// <summary>
        /// Implementers map to the interface type registered under symbol 0 in Initialise; every
        /// other type gets null.
        /// </summary>
        public Type GetAliasType(Type type)
        {
            Type testType = getInternalHandlerType(type);
            if (testType != null)
            {
                return testType;
            }
            return null;
        }
    }
}

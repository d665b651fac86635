/*
 * Maps a fixed set of primitive and common collection types to numeric wire symbols on a
 * CustomSerializerEngine, and handles values of any other type through symbol 0. Initialise must
 * run first: it stores the engine and registers every type in a fixed order, so each symbol number
 * comes from its position in that order. The serializer and deserializer delegates for the simple
 * types are built by the two factory methods at the end. Other values go through
 * SerializeUnhandledType and DeserializeUnhandledType. These try the SmartSerializeUtils format
 * first. If that throws anything other than a ProtoException, they fall back to the SerializeUtils
 * format.
 */
using System;
using System.Collections.Generic;
using System.Text;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace ObjectSynchronization {
	// 따로 type은 등록하지 않는다!! primitive type 전용으로 만들어진 Serializer
	public class PrimitivesCustomSerializer : ISharedObjectCustomSerializer {
		#region Fields
		/// <summary>
		/// Marker compared by IsUnhandledType against the start of a header; it holds the UTF-8
		/// bytes of a fixed three-character text.
		/// </summary>
		public static readonly byte[] OBNOTIX_PRIMITIVES_HEADER = Encoding.UTF8.GetBytes("AVP");
		/// <summary>
		/// Must equal the first symbol Initialise registers, because Initialise starts its counter
		/// at 0 and IsUnhandledType checks against this constant.
		/// </summary>
		public const ushort UNHANDLED_SYMBOL_TYPE = 0;
		public static readonly Type UNHANDLED_TYPE = typeof (UnhandledCustomSerializationClass);
		public const ushort UNHANDLED_TYPE_LATEST_VERSION = 0;
		/// <summary>
		/// Set by Initialise; the overload of SerializeUnhandledType that takes a Type uses it, so
		/// calling that overload before Initialise fails on a null reference.
		/// </summary>
		private CustomSerializerEngine customSerializerEngine;
		private CustomSerializerGroup customSerializerGroup;
		#endregion

		/// <summary>
		/// Returns the shared static marker array itself, not a copy.
		/// </summary>
		public byte[] HeaderMarker {
			get { return OBNOTIX_PRIMITIVES_HEADER; }
		}

		#region Public Methods

		/// <summary>
		/// 원격 노드에서 생성이 되었는데 로컬에 해당 정보가 없을떄 사용되므로 사실 의미가 없을수 있다.
		/// 즉시 사용 될수 있겠지만 자주 사용되지 않을 가능성이 높다.
		/// </summary>
		public Type GetAliasType(Type type) {
			// Returns null for every input, so this serializer supplies no alias for any type.
			return null;
		}

		public void DeserializeUnhandledType(byte[] binValue, ref int offset, Type type, out object result) {
			// The read is done on a copy of the offset. A failed new-format attempt therefore
			// leaves the caller's offset where it was, and the fallback reads again from the same
			// starting point.
			try {
				var newOffset = offset;
				newDeserializationUnhandledType(binValue, ref newOffset, out result);
				offset = newOffset;
			}
            // 2014-07-07 Legacy ModuleExtractor의 ModuleTable을 부르고 나면, Protobuf Serializer에서 ProtoException이 발생.
            catch (ProtoBuf.ProtoException) {
                Devel.DebuggerBreak();
                throw;
			}
			catch (Exception) {
				// Any failure other than ProtoException falls back to the older format; that path
				// reads from the untouched original offset and passes its own exceptions up to the
				// caller.
				oldDeserializeUnhandledType(binValue, ref offset, type, out result);
			}
		}

		public void SerializeUnhandledType(ref List<byte> resultList, object objValue) {
			// The list length is saved before writing so that bytes left by a partly finished
			// new-format write can be cut off before the fallback writes.
			int resultListCount = resultList.Count;
			try {
				newSerializationUnhandled(ref resultList, objValue);
			}
            catch (ProtoBuf.ProtoException) {
                Devel.DebuggerBreak();
                throw;
            }
			catch (Exception) {
				// Truncates back to the saved length; for example, if the list held 10 bytes and
				// the failed attempt added 4, RemoveRange(10, 4) restores it to 10 before the
				// older format appends.
				resultList.RemoveRange(resultListCount, resultList.Count - resultListCount);
				oldSerializeUnhandledType(ref resultList, objValue);
			}
		}

		// 수동으로 Unhandled Type에 대해서 Serialize 시킨다. header 정보, type 정보는 없이 반환된다.
		public void SerializeUnhandledType(Type objectType, object obj, out byte[] result, bool outputHeader) {
			// When the engine call returns false, the method throws ArgumentException and leaves
			// no usable result.
			if (!customSerializerEngine.InternalToByteArray(objectType, obj, out result, outputHeader, true)) {
				// true이면 항상 리턴.
				throw new ArgumentException("This method suppose to be able to serialize everything.");
			}
		}

		#endregion

		/// <summary>
		/// 바이트값이 Primitives에 세일이 되었는지 정보가 있는지 체크. 되어 있으면 헤더와 Unhandled 심볼타입, 버전정보가 들어가 있어야 함.
		/// </summary>
		public static bool IsUnhandledType(byte[] headers, ushort symbol) {
			// Both conditions must hold: the symbol is the unhandled symbol 0, and the marker
			// bytes are found in the headers, checked from index 0.
			return symbol == UNHANDLED_SYMBOL_TYPE && SerializeUtilsRawElement.IsBytesPatternFound(headers, OBNOTIX_PRIMITIVES_HEADER, 0);
		}


		#region New After protobuf improvement

		/// <summary>
		/// New format: reads one byte block through DeserializeBytes, then hands the block to
		/// SmartDeserialize; the outer framing matches the older format, and only the inner payload
		/// differs.
		/// </summary>
		private static void newDeserializationUnhandledType(byte[] binValue, ref int offset, out object result) {
			byte[] smartSerializedValues = SerializeUtilsRawElement.DeserializeBytes(binValue, ref offset);
			result = SmartSerializeUtils.SmartDeserialize(smartSerializedValues);
		}

		private static void newSerializationUnhandled(ref List<byte> resultList, object objValue) {
			// The whole value is encoded by SmartSerialize before anything is appended, then
			// written as a single byte block.
			byte[] smartSerializedValues = SmartSerializeUtils.SmartSerialize(objValue);
			SerializeUtilsRawElement.SerializeBytes(ref resultList, smartSerializedValues);
		}

		#endregion

		#region Old

		private void oldDeserializeUnhandledType(byte[] binValue, ref int offset, Type type, out object result) {
			// Older format: the same outer byte block, decoded with SerializeUtils.FromByteArray
			// instead of SmartDeserialize.
			byte[] origin = SerializeUtilsRawElement.DeserializeBytes(binValue, ref offset);
			result = SerializeUtils.FromByteArray(origin);
		}

		private void oldSerializeUnhandledType(ref List<byte> resultList, object objValue) {
			byte[] origin = SerializeUtils.ToByteArray(objValue);
			SerializeUtilsRawElement.SerializeBytes(ref resultList, origin);
		}

		#endregion

		#region Initialize

		public void Initialise(CustomSerializerEngine customSerializerEngine, CustomSerializerGroup customSerializerGroup) {
			this.customSerializerEngine = customSerializerEngine;
			this.customSerializerGroup = customSerializerGroup;

			// Symbols are assigned in the order of the calls below, so inserting, removing or
			// reordering a registration renumbers every type after it and changes the numbers
			// written on the wire. Counting from here: unhandled 0, byte 1, short 2, int 3, long
			// 4, float 5, double 6, DateTime 7, TimeSpan 8, bool 9, Guid 10, string 11, byte[] 12.
			ushort symbol = 0;
			// The unhandled entry is wired to this class's own fallback methods, which take the
			// ref List<byte> and ref offset delegate shapes.
			customSerializerEngine.RegisterSymbol(symbol++, UNHANDLED_TYPE, UNHANDLED_TYPE_LATEST_VERSION, SerializeUnhandledType, DeserializeUnhandledType, null);

			customSerializerEngine.RegisterSymbol(symbol++, typeof (byte), 0, getSimpleSerializer(typeof (byte)), getSimpleDeserializer(typeof (byte)), null);
			customSerializerEngine.RegisterSymbol(symbol++, typeof (short), 0, getSimpleSerializer(typeof (short)), getSimpleDeserializer(typeof (short)), null);
			customSerializerEngine.RegisterSymbol(symbol++, typeof (int), 0, getSimpleSerializer(typeof (int)), getSimpleDeserializer(typeof (int)), null);
			customSerializerEngine.RegisterSymbol(symbol++, typeof (long), 0, getSimpleSerializer(typeof (long)), getSimpleDeserializer(typeof (long)), null);
			customSerializerEngine.RegisterSymbol(symbol++, typeof (float), 0, getSimpleSerializer(typeof (float)), getSimpleDeserializer(typeof (float)), null);
			customSerializerEngine.RegisterSymbol(symbol++, typeof (double), 0, getSimpleSerializer(typeof (double)), getSimpleDeserializer(typeof (double)), null);

			customSerializerEngine.RegisterSymbol(symbol++, typeof (DateTime), 0, getSimpleSerializer(typeof (DateTime)), getSimpleDeserializer(typeof (DateTime)), null);
			customSerializerEngine.RegisterSymbol(symbol++, typeof (TimeSpan), 0, getSimpleSerializer(typeof (TimeSpan)), getSimpleDeserializer(typeof (TimeSpan)), null);
			customSerializerEngine.RegisterSymbol(symbol++, typeof (bool), 0, getSimpleSerializer(typeof (bool)), getSimpleDeserializer(typeof (bool)), null);
			customSerializerEngine.RegisterSymbol(symbol++, typeof (Guid), 0, getSimpleSerializer(typeof (Guid)), getSimpleDeserializer(typeof (Guid)), null);

			customSerializerEngine.RegisterSymbol(symbol++, typeof (string), 0, getSimpleSerializer(typeof (string)), getSimpleDeserializer(typeof (string)), null);
			customSerializerEngine.RegisterSymbol(symbol++, typeof (byte[]), 0, getSimpleSerializer(typeof (byte[])), getSimpleDeserializer(typeof (byte[])), null);

			// The KeyValuePair types take symbols 13 to 16 and use the engine's generic pair
			// methods instead of the simple delegates.
			customSerializerEngine.RegisterSymbol(symbol++, typeof (KeyValuePair<string, string>), 0, customSerializerEngine.SerializeKeyValuePair<string, string>, customSerializerEngine.DeserializeKeyValuePair<string, string>, null);
			customSerializerEngine.RegisterSymbol(symbol++, typeof (KeyValuePair<int, string>), 0, customSerializerEngine.SerializeKeyValuePair<int, string>, customSerializerEngine.DeserializeKeyValuePair<int, string>, null);
			customSerializerEngine.RegisterSymbol(symbol++, typeof (KeyValuePair<int, int>), 0, customSerializerEngine.SerializeKeyValuePair<int, int>, customSerializerEngine.DeserializeKeyValuePair<int, int>, null);
			customSerializerEngine.RegisterSymbol(symbol++, typeof (KeyValuePair<string, byte[]>), 0, customSerializerEngine.SerializeKeyValuePair<string, byte[]>, customSerializerEngine.DeserializeKeyValuePair<string, byte[]>, null);

			// List<int> takes symbol 17; the dictionaries below take 18 to 21.
			customSerializerEngine.RegisterSymbol(symbol++, typeof (List<int>), 0, customSerializerEngine.SerializeList<int>, customSerializerEngine.DeserializeList<int>, null);

			customSerializerEngine.RegisterSymbol(symbol++, typeof (Dictionary<int, int>), 0, customSerializerEngine.SerializeDictionary<int, int>, customSerializerEngine.DeserializeDictionary<int, int>, null);
			customSerializerEngine.RegisterSymbol(symbol++, typeof (Dictionary<int, byte[]>), 0, customSerializerEngine.SerializeDictionary<int, byte[]>, customSerializerEngine.DeserializeDictionary<int, byte[]>, null);
			customSerializerEngine.RegisterSymbol(symbol++, typeof (Dictionary<string, byte[]>), 0, customSerializerEngine.SerializeDictionary<string, byte[]>, customSerializerEngine.DeserializeDictionary<string, byte[]>, null);
			customSerializerEngine.RegisterSymbol(symbol++, typeof (Dictionary<string, string>), 0, customSerializerEngine.SerializeDictionary<string, string>, customSerializerEngine.DeserializeDictionary<string, string>, null);
            
            // The sets take symbols 22 and 23, with DerializeSet<T> passed in the serializer
            // position and DeserializeSet<T> in the deserializer position.
            customSerializerEngine.RegisterSymbol(symbol++, typeof(Set<int>), 0, customSerializerEngine.DerializeSet<int>, customSerializerEngine.DeserializeSet<int>, null);
            customSerializerEngine.RegisterSymbol(symbol++, typeof(Set<string>), 0, customSerializerEngine.DerializeSet<string>, customSerializerEngine.DeserializeSet<string>, null);
		}
		#endregion

		#region Implementation

		// Type에 맞는 간단한 Serializer들을 리턴한다.
		private CustomSerializerEngine.InternalCustomSerializer getSimpleSerializer(Type targetType) {
			// Each delegate casts objValue to the exact type. A boxed value of another type, such
			// as a boxed int given to the long delegate, throws InvalidCastException, and null
			// throws on unboxing for the value types.
			if (targetType == typeof (byte))
				return (ref List<byte> resultList, object objValue) => SerializeUtilsRawElement.SerializeByte(ref resultList, (byte) objValue);
			if (targetType == typeof (short))
				return (ref List<byte> resultList, object objValue) => SerializeUtilsRawElement.SerializeInt16(ref resultList, (short) objValue);
			if (targetType == typeof (int))
				return (ref List<byte> resultList, object objValue) => SerializeUtilsRawElement.SerializeInt32(ref resultList, (int) objValue);
			if (targetType == typeof (long))
				return (ref List<byte> resultList, object objValue) => SerializeUtilsRawElement.SerializeInt64(ref resultList, (long) objValue);
			if (targetType == typeof (float))
				return (ref List<byte> resultList, object objValue) => SerializeUtilsRawElement.SerializeFloat(ref resultList, (float) objValue);
			if (targetType == typeof (double))
				return (ref List<byte> resultList, object objValue) => SerializeUtilsRawElement.SerializeDouble(ref resultList, (double) objValue);
			if (targetType == typeof (DateTime))
				return (ref List<byte> resultList, object objValue) => SerializeUtilsRawElement.SerializeDateTime(ref resultList, (DateTime) objValue);
			if (targetType == typeof (TimeSpan))
				return (ref List<byte> resultList, object objValue) => SerializeUtilsRawElement.SerializeTimeSpan(ref resultList, (TimeSpan) objValue);
			if (targetType == typeof (bool))
				return (ref List<byte> resultList, object objValue) => SerializeUtilsRawElement.SerializeBoolean(ref resultList, (bool) objValue);
			if (targetType == typeof (Guid))
				return (ref List<byte> resultList, object objValue) => SerializeUtilsRawElement.SerializeGuid(ref resultList, (Guid) objValue);
			if (targetType == typeof (string))
				return (ref List<byte> resultList, object objValue) => SerializeUtilsRawElement.SerializeString(ref resultList, (string) objValue);
			if (targetType == typeof (byte[]))
				return (ref List<byte> resultList, object objValue) => SerializeUtilsRawElement.SerializeBytes(ref resultList, (byte[]) objValue);
			// Any type outside these twelve throws here; because Initialise calls this factory,
			// such a type would fail during registration, not during serialization.
			throw new ArgumentException("Unknown simple serializer for " + targetType);
		}

		// Type에 맞는 간단한 Deserializer들을 리턴한다.
		private CustomSerializerEngine.InternalCustomDeserializer getSimpleDeserializer(Type targetType) {
			// The returned delegates ignore their Type argument, move the offset forward through
			// the matching raw reader, and box the result into the out parameter.
			if (targetType == typeof (byte))
				return (byte[] binValue, ref int offset, Type type, out object result) => { result = SerializeUtilsRawElement.DeserializeByte(binValue, ref offset); };
			if (targetType == typeof (short))
				return (byte[] binValue, ref int offset, Type type, out object result) => { result = SerializeUtilsRawElement.DeserializeInt16(binValue, ref offset); };
			if (targetType == typeof (int))
				return (byte[] binValue, ref int offset, Type type, out object result) => { result = SerializeUtilsRawElement.DeserializeInt32(binValue, ref offset); };
			if (targetType == typeof (long))
				return (byte[] binValue, ref int offset, Type type, out object result) => { result = SerializeUtilsRawElement.DeserializeInt64(binValue, ref offset); };
			if (targetType == typeof (float))
				return (byte[] binValue, ref int offset, Type type, out object result) => { result = SerializeUtilsRawElement.DeserializeFloat(binValue, ref offset); };
			if (targetType == typeof (double))
				return (byte[] binValue, ref int offset, Type type, out object result) => { result = SerializeUtilsRawElement.DeserializeDouble(binValue, ref offset); };
			if (targetType == typeof (DateTime))
				return (byte[] binValue, ref int offset, Type type, out object result) => { result = SerializeUtilsRawElement.DeserializeDateTime(binValue, ref offset); };
			if (targetType == typeof (TimeSpan))
				return (byte[] binValue, ref int offset, Type type, out object result) => { result = SerializeUtilsRawElement.DeserializeTimeSpan(binValue, ref offset); };
			if (targetType == typeof (bool))
				return (byte[] binValue, ref int offset, Type type, out object result) => { result = SerializeUtilsRawElement.DeserializeBoolean(binValue, ref offset); };
			if (targetType == typeof (Guid))
				return (byte[] binValue, ref int offset, Type type, out object result) => { result = SerializeUtilsRawElement.DeserializeGuid(binValue, ref offset); };
			if (targetType == typeof (string))
				return (byte[] binValue, ref int offset, Type type, out object result) => { result = SerializeUtilsRawElement.DeserializeString(binValue, ref offset); };
			if (targetType == typeof (byte[]))
				return (byte[] binValue, ref int offset, Type type, out object result) => { result = SerializeUtilsRawElement.DeserializeBytes(binValue, ref offset); };
			// Mirrors the serializer factory; the two must cover the same types, or Initialise
			// throws partway through registration.
			throw new ArgumentException("Unknown simple deserializer for type " + targetType.FullName);
		}

		#endregion
	}
}

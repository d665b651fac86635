using System;
using System.Collections.Generic;
using System.Text;

namespace R3.Avalanche.Utils
{
	/// <summary>
	/// Writes primitive values to, and reads them back from, a flat byte list: fixed-size values
	/// little-endian as BitConverter gives them, strings and byte arrays with an Int32 length in
	/// front (-1 for null), collections as an Int32 count followed by their elements.
	/// </summary>
	public static class SerializeUtilsRawElement
	{
		#region Write

		/// <summary>
		/// A null array is written as length -1 and an empty one as length 0 with no bytes after
		/// it, so the reader can tell them apart. For example, {7, 8} becomes 02 00 00 00 07 08 on
		/// a little-endian machine.
		/// </summary>
		public static void SerializeBytes(ref List<byte> resultList, byte[] value)
		{
			if (value == null)
			{
				SerializeInt32(ref resultList, -1);
				return;
			}
			SerializeInt32(ref resultList, value.Length);
			resultList.AddRange(value);
		}

		public static void SerializeString(ref List<byte> resultList, string value)
		{
			// The length prefix counts UTF-8 bytes, not characters, so "é" is written with length
			// 2.
			SerializeBytes(ref resultList, value == null ? null : Encoding.UTF8.GetBytes(value));
		}

		public static void SerializeByte(ref List<byte> resultList, byte value)
		{
			resultList.Add(value);
		}

		public static void SerializeBoolean(ref List<byte> resultList, bool value)
		{
			// Only 1 or 0 is written, but the reader takes any non-zero byte as true.
			resultList.Add(value ? (byte)1 : (byte)0);
		}

		public static void SerializeInt16(ref List<byte> resultList, short value)
		{
			resultList.AddRange(BitConverter.GetBytes(value));
		}

		public static void SerializeUInt16(ref List<byte> resultList, ushort value)
		{
			resultList.AddRange(BitConverter.GetBytes(value));
		}

		public static void SerializeInt32(ref List<byte> resultList, int value)
		{
			resultList.AddRange(BitConverter.GetBytes(value));
		}

		public static void SerializeInt64(ref List<byte> resultList, long value)
		{
			resultList.AddRange(BitConverter.GetBytes(value));
		}

		public static void SerializeUInt64(ref List<byte> resultList, ulong value)
		{
			resultList.AddRange(BitConverter.GetBytes(value));
		}

		public static void SerializeFloat(ref List<byte> resultList, float value)
		{
			resultList.AddRange(BitConverter.GetBytes(value));
		}

		public static void SerializeDouble(ref List<byte> resultList, double value)
		{
			resultList.AddRange(BitConverter.GetBytes(value));
		}

		public static void SerializeDateTime(ref List<byte> resultList, DateTime value)
		{
			// ToBinary keeps the DateTimeKind with the ticks, and DeserializeDateTime restores it
			// through FromBinary.
			SerializeInt64(ref resultList, value.ToBinary());
		}

		public static void SerializeTimeSpan(ref List<byte> resultList, TimeSpan value)
		{
			// Ticks are 100-nanosecond units, so one second is written as 10,000,000.
			SerializeInt64(ref resultList, value.Ticks);
		}

		public static void SerializeGuid(ref List<byte> resultList, Guid value)
		{
			// Always 16 bytes with no length prefix; DeserializeGuid reads exactly 16.
			resultList.AddRange(value.ToByteArray());
		}

		public static void SerializeColor(ref List<byte> resultList, System.Windows.Media.Color value)
		{
			// The order A, R, G, B must match the order DeserializeColor reads.
			resultList.Add(value.A);
			resultList.Add(value.R);
			resultList.Add(value.G);
			resultList.Add(value.B);
		}

		/// <summary>
		/// Each element is written by serializer, as the type T, with no length in front: the
		/// deserializer reads it in place.
		/// </summary>
		public static void SerializeEnumerable<T>(ref List<byte> resultList, IEnumerable<T> values, SerializerDelegate serializer)
		{
			// The values are copied first so the count can be written before the elements and the
			// source is enumerated only once. A null collection is written as count 0 and reads
			// back as an empty array, not null.
			var items = new List<T>(values ?? new T[0]);
			SerializeInt32(ref resultList, items.Count);
			foreach (T item in items)
			{
				resultList.AddRange(serializer(typeof(T), item));
			}
		}

		public static void SerializeDictionary<TKey, TValue>(ref List<byte> resultList, IDictionary<TKey, TValue> values, SerializerDelegate serializer)
		{
			// A null dictionary is written as count 0 and reads back as an empty dictionary.
			SerializeInt32(ref resultList, values == null ? 0 : values.Count);
			if (values == null)
			{
				return;
			}
			foreach (KeyValuePair<TKey, TValue> pair in values)
			{
				SerializeKeyValuePair(ref resultList, pair, serializer);
			}
		}

		public static void SerializeKeyValuePair<TKey, TValue>(ref List<byte> resultList, KeyValuePair<TKey, TValue> pair, SerializerDelegate serializer)
		{
			// Key then value, with no separator; the reader depends on this order.
			resultList.AddRange(serializer(typeof(TKey), pair.Key));
			resultList.AddRange(serializer(typeof(TValue), pair.Value));
		}

		#endregion

		#region Read

		public static byte[] DeserializeBytes(byte[] binValue, ref int offset)
		{
			int length = DeserializeInt32(binValue, ref offset);
			// Any negative length reads as null, not only -1.
			if (length < 0)
			{
				return null;
			}
			byte[] result = new byte[length];
			// Array.Copy throws if fewer than length bytes remain, and offset is advanced only
			// after the copy succeeds.
			Array.Copy(binValue, offset, result, 0, length);
			offset += length;
			return result;
		}

		public static string DeserializeString(byte[] binValue, ref int offset)
		{
			byte[] bytes = DeserializeBytes(binValue, ref offset);
			return bytes == null ? null : Encoding.UTF8.GetString(bytes);
		}

		public static byte DeserializeByte(byte[] binValue, ref int offset)
		{
			// Every reader leaves offset just past the value it consumed, so calls can be chained
			// in the order the values were written.
			return binValue[offset++];
		}

		public static bool DeserializeBoolean(byte[] binValue, ref int offset)
		{
			return binValue[offset++] != 0;
		}

		public static short DeserializeInt16(byte[] binValue, ref int offset)
		{
			short result = BitConverter.ToInt16(binValue, offset);
			offset += sizeof(short);
			return result;
		}

		public static ushort DeserializeUInt16(byte[] binValue, ref int offset)
		{
			ushort result = BitConverter.ToUInt16(binValue, offset);
			offset += sizeof(ushort);
			return result;
		}

		public static int DeserializeInt32(byte[] binValue, ref int offset)
		{
			// BitConverter throws if fewer than four bytes remain from offset.
			int result = BitConverter.ToInt32(binValue, offset);
			offset += sizeof(int);
			return result;
		}

		public static long DeserializeInt64(byte[] binValue, ref int offset)
		{
			long result = BitConverter.ToInt64(binValue, offset);
			offset += sizeof(long);
			return result;
		}

		public static ulong DeserializeUInt64(byte[] binValue, ref int offset)
		{
			ulong result = BitConverter.ToUInt64(binValue, offset);
			offset += sizeof(ulong);
			return result;
		}

		public static float DeserializeFloat(byte[] binValue, ref int offset)
		{
			float result = BitConverter.ToSingle(binValue, offset);
			offset += sizeof(float);
			return result;
		}

		public static double DeserializeDouble(byte[] binValue, ref int offset)
		{
			double result = BitConverter.ToDouble(binValue, offset);
			offset += sizeof(double);
			return result;
		}

		public static DateTime DeserializeDateTime(byte[] binValue, ref int offset)
		{
			return DateTime.FromBinary(DeserializeInt64(binValue, ref offset));
		}

		public static TimeSpan DeserializeTimeSpan(byte[] binValue, ref int offset)
		{
			return new TimeSpan(DeserializeInt64(binValue, ref offset));
		}

		public static Guid DeserializeGuid(byte[] binValue, ref int offset)
		{
			byte[] bytes = new byte[16];
			Array.Copy(binValue, offset, bytes, 0, 16);
			offset += 16;
			return new Guid(bytes);
		}

		public static System.Windows.Media.Color DeserializeColor(byte[] binValue, ref int offset)
		{
			byte a = binValue[offset++];
			byte r = binValue[offset++];
			byte g = binValue[offset++];
			byte b = binValue[offset++];
			return System.Windows.Media.Color.FromArgb(a, r, g, b);
		}

		public static T[] DeserializeEnumerable<T>(byte[] binValue, ref int offset, DeserializerDelegate deserializer)
		{
			int count = DeserializeInt32(binValue, ref offset);
			// The count comes from the data; a negative count makes the array allocation throw.
			T[] result = new T[count];
			for (int i = 0; i < count; i++)
			{
				result[i] = (T)deserializer(typeof(T), binValue, ref offset);
			}
			return result;
		}

		public static Dictionary<TKey, TValue> DeserializeDictionary<TKey, TValue>(byte[] binValue, ref int offset, DeserializerDelegate deserializer)
		{
			int count = DeserializeInt32(binValue, ref offset);
			var result = new Dictionary<TKey, TValue>(count);
			for (int i = 0; i < count; i++)
			{
				KeyValuePair<TKey, TValue> pair = DeserializeKeyValuePair<TKey, TValue>(binValue, ref offset, deserializer);
				// The indexer is used instead of Add, so a key that appears twice in the data
				// keeps its last value instead of throwing.
				result[pair.Key] = pair.Value;
			}
			return result;
		}

		public static KeyValuePair<TKey, TValue> DeserializeKeyValuePair<TKey, TValue>(byte[] binValue, ref int offset, DeserializerDelegate deserializer)
		{
			TKey key = (TKey)deserializer(typeof(TKey), binValue, ref offset);
			TValue value = (TValue)deserializer(typeof(TValue), binValue, ref offset);
			return new KeyValuePair<TKey, TValue>(key, value);
		}

		#endregion

		#region Whole values

		/// <summary>
		/// True when pattern stands in data at offset.
		/// </summary>
		public static bool IsBytesPatternFound(byte[] data, byte[] pattern, int offset)
		{
			// An empty pattern matches at any offset from 0 to data.Length inclusive.
			if (data == null || pattern == null || offset < 0 || offset + pattern.Length > data.Length)
			{
				return false;
			}
			for (int i = 0; i < pattern.Length; i++)
			{
				if (data[offset + i] != pattern[i])
				{
					return false;
				}
			}
			return true;
		}

		public static byte[] ConvertDoubleToByteArray(this double value)
		{
			return BitConverter.GetBytes(value);
		}

		public static double ConvertByteArrayToDouble(this byte[] value)
		{
			// Only the first eight bytes are read; any bytes after them are ignored.
			return BitConverter.ToDouble(value, 0);
		}

		public static byte[] ConvertInt32ToByteArray(int value)
		{
			return BitConverter.GetBytes(value);
		}

		public static int ConvertByteArrayToInt32(byte[] value)
		{
			return BitConverter.ToInt32(value, 0);
		}

		public static byte[] ConvertBoolToByteArray(bool value)
		{
			// BitConverter writes a bool as a single byte.
			return BitConverter.GetBytes(value);
		}

		public static bool ConvertByteArrayToBool(byte[] value)
		{
			return BitConverter.ToBoolean(value, 0);
		}

		public static byte[] ConvertStringToByteArray(string value)
		{
			var list = new List<byte>();
			// Unlike the Int32 and Double conversions, this result carries the Int32 length
			// prefix, and ConvertByteArrayToString expects it.
			SerializeString(ref list, value);
			return list.ToArray();
		}

		public static string ConvertByteArrayToString(byte[] value)
		{
			int offset = 0;
			return DeserializeString(value, ref offset);
		}

		public static byte[] ConvertRectToByteArray(System.Windows.Rect value)
		{
			var list = new List<byte>();
			// Four doubles make 32 bytes; ConvertByteArrayToRect reads them back in the same
			// order.
			SerializeDouble(ref list, value.X);
			SerializeDouble(ref list, value.Y);
			SerializeDouble(ref list, value.Width);
			SerializeDouble(ref list, value.Height);
			return list.ToArray();
		}

		public static System.Windows.Rect ConvertByteArrayToRect(byte[] value)
		{
			int offset = 0;
			double x = DeserializeDouble(value, ref offset);
			double y = DeserializeDouble(value, ref offset);
			double width = DeserializeDouble(value, ref offset);
			double height = DeserializeDouble(value, ref offset);
			return new System.Windows.Rect(x, y, width, height);
		}

		#endregion
	}
}

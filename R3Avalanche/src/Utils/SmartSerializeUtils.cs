using System;
using System.Collections.Generic;
using System.IO;
using ProtoBuf;
using ProtoBuf.Meta;

namespace R3.Avalanche.Utils
{
	/// <summary>
	/// Serialization as extension methods. SmartSerialize writes a protobuf contract type with
	/// protobuf-net (its type name first) and any other type with SerializeUtils' binary formatter;
	/// a leading byte tells SmartDeserialize which of the two follows.
	/// </summary>
	public static class SmartSerializeUtils
	{
		private const byte BINARY_FORMATTER = 0;
		private const byte PROTOBUF = 1;

		public static byte[] ToByteArray(this object obj)
		{
			return SerializeUtils.ToByteArray(obj);
		}

		public static object FromByteArray(this byte[] data)
		{
			return SerializeUtils.FromByteArray(data);
		}

		/// <summary>
		/// Writes a dictionary with protobuf-net, as ProtoSerializerUtils reads it back: the
		/// whiteboard items' diffs come this way.
		/// </summary>
		public static byte[] ToByteArray<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
		{
			return ProtoSerializerUtils.ToByteArray(dictionary);
		}

		/// <summary>
		/// Reads what ProtoSerializerUtils.ToByteArray wrote: the relay's fragments and the master
		/// repository's pushed updates come this way.
		/// </summary>
		public static T FromByteArray<T>(this byte[] data)
		{
			return ProtoSerializerUtils.FromByteArray<T>(data);
		}

		public static byte[] SmartSerialize(this object obj)
		{
			if (obj == null)
			{
				return null;
			}
			using (MemoryStream stream = new MemoryStream())
			{
				Type type = obj.GetType();
				if (Attribute.IsDefined(type, typeof(ProtoContractAttribute), false))
				{
					stream.WriteByte(PROTOBUF);
					new BinaryWriter(stream).Write(type.AssemblyQualifiedName);
					RuntimeTypeModel.Default.Serialize(stream, obj);
				}
				else
				{
					stream.WriteByte(BINARY_FORMATTER);
					byte[] data = SerializeUtils.ToByteArray(obj);
					stream.Write(data, 0, data.Length);
				}
				return stream.ToArray();
			}
		}

		public static object SmartDeserialize(this byte[] data)
		{
			if (data == null || data.Length == 0)
			{
				return null;
			}
			using (MemoryStream stream = new MemoryStream(data, 1, data.Length - 1))
			{
				if (data[0] == PROTOBUF)
				{
					Type type = TypeResolutionCache.GetType(new BinaryReader(stream).ReadString());
					return RuntimeTypeModel.Default.Deserialize(stream, null, type);
				}
				byte[] rest = new byte[data.Length - 1];
				Array.Copy(data, 1, rest, 0, rest.Length);
				return SerializeUtils.FromByteArray(rest);
			}
		}

		public static string ToText(this object obj)
		{
			byte[] data = obj.SmartSerialize();
			return data == null ? "" : Convert.ToBase64String(data);
		}

		public static object FromText(string text)
		{
			return string.IsNullOrEmpty(text) ? null : Convert.FromBase64String(text).SmartDeserialize();
		}
	}
}

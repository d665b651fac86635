using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Reflection;
using System.IO;
using System.Text;
using System.Runtime.Serialization.Json;
using System.Text.RegularExpressions;
using ProtoBuf;
using ProtoBuf.Meta;

namespace R3.Avalanche.Utils
{
	/// <summary>
	/// Static class with versions of serialization methods
	/// </summary>
	public class SerializeUtils
	{
		/// <summary>
		/// Convert any object to Base-64 encoded text
		/// </summary>
		/// <param name="obj">Object to convert</param>
		/// <returns>Base-64 encoded text</returns>
		public static string ToText(object obj)
		{
			// Just return empty string for null objects
			if (obj==null) { return ""; }

			// Get serialized w/ Base64 encoding
			return Convert.ToBase64String(ToByteArray(obj));
		}

		/// <summary>
		/// Convert any object from Base 64 encoded bytes
		/// </summary>
		/// <param name="text">Base-64 encoded data from ToText</param>
		/// <returns>Converted object</returns>
		public static object FromText(string text)
		{
			return FromText(text, TypeResolutionCache.ResolveType);
		}

		/// <summary>
		/// Convert any object from Base 64 encoded bytes
		/// </summary>
		/// <param name="text">Base-64 encoded data from ToText</param>
		/// <param name="typeResolverMethod">Method for resolving types</param>
		/// <returns>Converted object</returns>
		public static object FromText(string text, TypeResolverMethod typeResolverMethod)
		{
			// Clean up null characters that may have been added
			text = (text ?? "").Trim('\0');

			// Don't try to parse null or empty objects
			if (string.IsNullOrEmpty(text)) { return null; }

			try
			{
				// Convert data from base 64 encoding
				byte[] data = convertFromBase64String(text);
				return FromByteArray(data, typeResolverMethod);
			}
			catch (SerializationException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new SerializationException("Error deserializing", ex);
			}
		}

		/// <summary>
		/// Convert from a base-64 string
		/// </summary>
		/// <param name="text">Base 64 string</param>
		/// <returns>Byte array</returns>
		private static byte[] convertFromBase64String(string text)
		{
			try
			{
				// Convert straight from base 64
				return Convert.FromBase64String(text);
			}
			catch (FormatException)
			{
				// Conversion of default message failed, so it may be corrupted or edited; try to parse it into correct bytes
				string formattedText = RemoveInvalidBase64Chars(text);
				return Convert.FromBase64String(formattedText);
			}
		}

		/// <summary>
		/// Method to replace invalid Base-64 characters
		/// </summary>
		public static string RemoveInvalidBase64Chars(string strSource)
		{
			return Regex.Replace(strSource, "[^0-9a-zA-Z=+\\/]", "A");
		}

		/// <summary>
		/// Function to constrain types to be serializible
		/// </summary>
		public static void ConstrainType<T>()
		{
			Type t = typeof(T);
			if (!t.IsSerializable)
			{
				throw new SerializationException(string.Format("The type {0} is not serializable", t));
			}
		}

		/// <summary>
		/// True if a serialization exception is caused by a missing assembly
		/// </summary>
		/// <param name="e">Exception</param>
		/// <returns>True if something has a missing assembly</returns>
		public static bool ContainsMissingAssemblyException(SerializationException e)
		{
			return findMissingAssemblyExceptionWithin(e)!=null;
		}

		/// <summary>
		/// Find the missing assembly exception within a potentially-wrapped exception
		/// </summary>
		/// <param name="e">Potentially wrapped exception</param>
		/// <returns>Missing assembly exception (or null if not found)</returns>
		private static Exception findMissingAssemblyExceptionWithin(Exception e)
		{
			Exception current = e;
			do
			{
				if (current.Message.Contains("Unable to find assembly"))
				{
					return current;
				}
				current = current.InnerException;
			}
			while (current!=null);
			return null;
		}

		/// <summary>
		/// Get the name of the missing assembly from an exception where ContainsMissingAssemblyException is true
		/// </summary>
		/// <param name="e">Exception</param>
		/// <returns>Assembly name</returns>
		public static string GetMissingAssemblyNameFromException(SerializationException e)
		{
			Exception exception = findMissingAssemblyExceptionWithin(e);
			if (exception != null)
			{
				string remainder = exception.Message.Remove(0, 25);
				int num = remainder.IndexOf(',');
				if (num >= 0)
				{
					return remainder.Remove(num);
				}
			}
			return "None";
		}

		/// <summary>
		/// Convert any object to an array of bytes using the binary formatter
		/// </summary>
		/// <param name="obj">Object to convert to an array of bytes</param>
		/// <returns>Array of bytes</returns>
		public static byte[] ToByteArray(object obj)
		{
			if (obj==null)
			   return null;
			
		   Stream stream = new MemoryStream();
		   serializeToStream(stream, obj);
		   stream.Seek(0, SeekOrigin.Begin);
		   byte[] targetBytes = new byte[stream.Length];
		   stream.Read(targetBytes, 0, (int)stream.Length);
		   return targetBytes;
		}

		/// <summary>
		/// Serialize an object to a stream
		/// </summary>
		/// <param name="stream">Target stream</param>
		/// <param name="obj">Object to serialize to stream</param>
		private static void serializeToStream(Stream stream, object obj)
		{
			BinaryFormatter formatter = new BinaryFormatter();
			formatter.FilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full;
			formatter.Serialize(stream, obj);
		}

		/// <summary>
		/// Convert any array of bytes to an object
		/// </summary>
		/// <param name="array">Array of bytes</param>
		/// <returns>Converted object</returns>
		public static object FromByteArray(byte[] array)
		{
			return FromByteArray(array, TypeResolutionCache.ResolveType);
		}

		/// <summary>
		/// Convert any array of bytes to an object
		/// </summary>
		/// <param name="array">Array of bytes</param>
		/// <param name="typeResolverMethod">Method for resolving and type</param>
		/// <returns>Converted object</returns>
		public static object FromByteArray(byte[] array, TypeResolverMethod typeResolverMethod)
		{
			if (array==null || array.Length==0) { return null; }

			try
			{
				return deserializeFromStream(new MemoryStream(array), typeResolverMethod);
			}
			catch (Exception ex)
			{
				throw new SerializationException("Error deserializing", ex);
			}
		}

		/// <summary>
		/// Deserialize from stream
		/// </summary>
		/// <param name="stream">Stream</param>
		/// <param name="typeResolverMethod">Method to resolver type</param>
		/// <returns>Deserialized object</returns>
		private static object deserializeFromStream(Stream stream, TypeResolverMethod typeResolverMethod)
		{
			return new BinaryFormatter()
			{
				FilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full,
				Binder = new BinderUtility(typeResolverMethod)
			}.Deserialize(stream);
		}

		/// <summary>
		/// Read any object from a file
		/// </summary>
		/// <param name="path">Path to file to load object from</param>
		/// <returns></returns>
		public static object FromFile(string path)
		{
			return FromFile(path, TypeResolutionCache.ResolveType);
		}

		/// <summary>
		/// Read any object from a file
		/// </summary>
		/// <param name="path">Path to file to load object from</param>
		/// <param name="typeResolverMethod">Method to resolve types</param>
		/// <returns></returns>
		public static object FromFile(string path, TypeResolverMethod typeResolverMethod)
		{
			using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				return deserializeFromStream(stream, typeResolverMethod);
			}
		}

		/// <summary>
		/// Save any object to a file
		/// </summary>
		/// <param name="path">Path to save data to</param>
		/// <param name="obj">Object to write to file</param>
		public static void ToFile(string path, object obj)
		{
			using (FileStream stream = new FileStream(path, FileMode.Create))
			{
				serializeToStream(stream, obj);
			}
		}

		#region Helper functions

		/// <summary>
		/// Clones a value through serializing it and then deserializing it back into a value
		/// </summary>
		/// <param name="objValue">Object value (if null, null is returned)</param>
		/// <returns>Clone of object value</returns>
		public static T Clone<T>(T objValue)
		{
		   return (T)FromByteArray(ToByteArray(objValue));
		}

		/// <summary>
		/// Convert a double to bytes
		/// </summary>
		/// <param name="d"></param>
		/// <returns></returns>
		public static byte[] ConvertDoubleToByteArray(double d)
		{
			return BitConverter.GetBytes(d);
		}

		/// <summary>
		/// Convert bytes back to value
		/// </summary>
		/// <param name="b"></param>
		/// <returns></returns>
		public static double ConvertByteArrayToDouble(byte[] b)
		{
			return BitConverter.ToDouble(b, 0);
		}

		#endregion

		#region Utility classes

		/// <summary>
		/// Utility class for controlling deserializization binding
		/// </summary>
		internal class BinderUtility : SerializationBinder
		{
			/// <summary>
			/// Backing type resolver method
			/// </summary>
			private TypeResolverMethod typeResolverMethod;

			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="typeResolverMethod">Method to use for type resolution</param>
			public BinderUtility(TypeResolverMethod typeResolverMethod)
			{
				this.typeResolverMethod = typeResolverMethod;
			}

			/// <summary>
			/// Bind to the specified type
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				// Resolve the type using the backing method if non-null
				Type type;
				if (typeResolverMethod!=null && typeResolverMethod(assemblyName, typeName, out type))
				{
					return type;
				}

				// Use the default type cache w/o an assembly
				return TypeResolutionCache.GetType(typeName);
			}
		}

		#endregion

	}

	/// <summary>
	/// Data contract serialization utilities
	/// </summary>
	public static class DataContractSerializeUtils<T>
	{
		/// <summary>
		/// Convert any object to string
		/// </summary>
		/// <param name="objValue"></param>
		/// <returns></returns>
		public static string ToText(T objValue)
		{
			using (Stream stream = new MemoryStream())
			{
				DataContractSerializer serializer = new DataContractSerializer(typeof(T));
				serializer.WriteObject(stream, objValue);
				stream.Flush();
				stream.Position = 0;
				StreamReader sr = new StreamReader(stream);
				return sr.ReadToEnd();
			}
		}

		/// <summary>
		/// Convert string back to an object
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static T FromText(string data)
		{
			using (Stream stream = new MemoryStream(Encoding.UTF8.GetBytes(data)))
			{
				DataContractSerializer serializer = new DataContractSerializer(typeof(T));
				return (T)serializer.ReadObject(stream);
			}
		}
	}

	/// <summary>
	/// Serialization utilities
	/// </summary>
	public class SerializeUtils<T>
	{
		/// <summary>
		/// Convert any object to an array of bytes
		/// </summary>
		/// <param name="obj">Object to convert to an array of bytes</param>
		/// <returns>Array of bytes</returns>
		public static byte[] ToByteArray(T obj)
		{
		   return SerializeUtils.ToByteArray(obj);
		}

		/// <summary>
		/// Convert any array of bytes to an object
		/// </summary>
		/// <param name="array">Array of bytes</param>
		/// <returns>Converted object</returns>
		public static T FromByteArray(byte[] array)
		{
			if (array==null || array.Length==0) { return default(T); }
			return (T)SerializeUtils.FromByteArray(array);
		}
	}

	/// <summary>
	/// Protocol buffer utils
	/// </summary>
	public static class ProtoSerializerUtils
	{
		/// <summary>
		/// Runtime type model object
		/// </summary>
		private static RuntimeTypeModel runtimeTypeModel = createDefaultRuntimeTypeModel();

		/// <summary>
		/// Create the runtime type model
		/// </summary>
		/// <returns>RuntimeTypeModel</returns>
		private static RuntimeTypeModel createDefaultRuntimeTypeModel()
		{
			// Use the default runtime type model
			RuntimeTypeModel model = RuntimeTypeModel.Default;

			// A runtime without WPF (Mono) has none of these types, and serializes all others.
			try
			{
				addWpfTypes(model);
			}
			catch (FileNotFoundException)
			{
			}
			return model;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void addWpfTypes(RuntimeTypeModel model)
		{
			// Add certain data types from third-party libraries
			model.Add(typeof(System.Windows.Media.Color), false).Add("R", "G", "B", "A");
			model.Add(typeof(System.Windows.Media.SolidColorBrush), false).Add("Color");
			model.Add(typeof(System.Windows.Rect), false).Add("X", "Y", "Width", "Height");
			model.Add(typeof(System.Windows.Point), false).Add("X", "Y");
		}

		/// <summary>
		/// Convert any object to an array of bytes
		/// </summary>
		/// <param name="connectionData">Object to convert to an array of bytes</param>
		/// <returns>Array of bytes</returns>
		public static byte[] ToByteArray<T>(T connectionData)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				runtimeTypeModel.Serialize(ms, connectionData);
				byte[] bytes = new byte[ms.Length];
				ms.Position = 0;
				ms.Read(bytes, 0, bytes.Length);
				return bytes;
			}
		}

		/// <summary>
		/// Convert bytes back to an object
		/// </summary>
		/// <param name="data">Array of bytes</param>
		/// <returns>Protobuf value</returns>
		public static T FromByteArray<T>(byte[] data)
		{
		   if (data==null || data.Length==0) { return default(T); }
			using (MemoryStream ms = new MemoryStream(data))
			{
				return (T)runtimeTypeModel.Deserialize(ms, null, typeof(T));
			}
		}

		/// <summary>
		/// Convert any object to Base-64 encoded text
		/// </summary>
		/// <param name="obj">Object to convert</param>
		/// <returns>Base-64 encoded text</returns>
		public static string ToText<T>(T obj)
		{
		   return Convert.ToBase64String(ToByteArray(obj));
		}

		/// <summary>
		/// Convert Base-64 encoded text to an object
		/// </summary>
		/// <param name="objValue">Base-64 encoded text</param>
		/// <returns>Converted object</returns>
		public static T FromText<T>(string objValue)
		{
			return FromByteArray<T>(Convert.FromBase64String(objValue));
		}

		/// <summary>
		/// Convert bytes back to an object
		/// </summary>
		/// <param name="targetType">Type to deserialize</param>
		/// <param name="binValue">Array of bytes</param>
		/// <returns>Protobuf value</returns>
		public static object FromByteArray(Type targetType, byte[] binValue)
		{
			using (MemoryStream ms = new MemoryStream(binValue))
			{
				return runtimeTypeModel.Deserialize(ms, null, targetType);
			}
		}
	}
}

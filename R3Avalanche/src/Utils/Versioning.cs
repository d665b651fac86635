/*
 * Stores a per-type version stamp alongside serialized fields and, on reading, upgrades data
 * stamped with another version step by step. GetSerializer and GetDeserializer wrap a
 * SerializationInfo in SimpleWrapper, which carries the type whose defining assembly supplies the
 * version and whose full name forms the stamp key. Serializing writes the current assembly version
 * under that key; deserializing reads it back, and when it differs asks UpgradePathRegister for an
 * ObjectUpgrader whose output is checked again, until the versions match, no stamp is found or no
 * upgrader exists. SimpleWrapper's getters return a default instead of throwing for absent or
 * unreadable entries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace R3.Avalanche.Utils
{
	/// <summary>
	/// Generates SerializationInfo objects with added version information.
	/// Can be deserialized with VersioningWrapper, which adds functionality
	/// to trigger object upgrading.
	/// </summary>
	public static class Versioning
	{
		/// <summary>
		/// Gets a serialization info for an object that was serialized using GetSerializationInfo.
		/// </summary>
		/// <param name="original_info"></param>
		/// <param name="context"></param>
		/// <returns>A serialization info object that will upgrade any objects serialized with a previous program revision.</returns>
		public static ISerializationInfo GetDeserializer(this SerializationInfo original_info, StreamingContext context, Type deserializationType)
		{
			// Wrapping first lets get_deserializer and any upgrader work against
			// ISerializationInfo, with its defaulting getters and the type that supplies the
			// version.
			return get_deserializer(new SimpleWrapper(original_info, deserializationType), context);
		}

		/// <summary>
		/// gets a serialization info object for ISerializable. This
		/// serializer info object will version the class being serialized: This allows
		/// automatic updating of values serialized in previous versions.
		/// </summary>
		/// <param name="original_info"></param>
		/// <param name="context"></param>
		/// <param name="serializationType">type to store object version for</param>
		/// <returns></returns>
		public static ISerializationInfo GetSerializer(this SerializationInfo original_info, StreamingContext context, Type serializationType)
		{
			return get_serializer(new SimpleWrapper(original_info, serializationType), context);
		}

		/// <summary>
		/// Optional hook; when set it receives the same format string and exception that
		/// get_deserializer also passes to DebugUtils.WriteException.
		/// </summary>
		public static Action<string, Exception> DebugWriteException;

		private static string get_version_string(ISerializationInfo info)
		{
			Type typeBeingSerialized = info.GetVersionTypingInfo();
			// The key is per type, e.g. "StoredVersion#N.Widget" for type N.Widget, so calls made
			// with different types on one info write separate keys.
			return "StoredVersion#" + typeBeingSerialized.FullName;
		}

		internal static ISerializationInfo get_deserializer(ISerializationInfo info, StreamingContext context)
		{
			string version = null;
			// Any failure while reading the stamp is logged and leaves version null, which the
			// check below treats as unversioned data; through SimpleWrapper an absent key already
			// yields null without throwing.
			try
			{
				string versionArchiveKey = get_version_string(info);
				version = info.GetString(versionArchiveKey);
			}
			catch (Exception e)
			{
				if (DebugWriteException != null)
				{
					Versioning.DebugWriteException("Error deserializing version information: {0}", e);
				}
				DebugUtils.WriteException("Error deserializing version information: {0}", e);
			}
			// The current version is that of the assembly defining the typing type, not of the
			// running executable, e.g. 2.1.0.0.
			Version currentAppVersion = info.GetVersionTypingInfo().Assembly.GetName().Version;
			// Data with no stamp is returned as is and no upgrade is tried.
			if (string.IsNullOrEmpty(version))
			{
				return info;
			}
			Version storedVersion = new Version(version);
			if (currentAppVersion == storedVersion)
			{
				return info;
			}
			ObjectUpgrader upgrader = UpgradePathRegister.GetObjectUpgrader(info.GetVersionTypingInfo(), storedVersion, currentAppVersion);

			if (upgrader == null)
			{
				return info;
			}
			else
			{
				// The upgrader's output is checked again with the same steps, so a stamp it
				// carries can trigger further upgrades; recursion ends when a stamp is absent,
				// equals the current version, or has no registered upgrader.
				return get_deserializer(upgrader.constructNewVersion(info, context), context);
			}
		}

		internal static ISerializationInfo get_serializer(ISerializationInfo info, StreamingContext context)
		{
			Version currentVersion = info.GetVersionTypingInfo().Assembly.GetName().Version;
			try
			{
				// SerializationInfo.AddValue throws when the name is already present, so obtaining
				// a serializer twice for the same type on one info fails here.
				info.AddValue(get_version_string(info), currentVersion.ToString());
			}
			catch
			{
				System.Diagnostics.Trace.WriteLine("Error reading version information, are you should you haven't called getSerializer instead of getDeserializer in " + info.GetVersionTypingInfo().FullName + "?");
				// The trace only adds context; the original exception still reaches the caller.
				throw;
			}
			return info;
		}
	}

	/// <summary>
	/// fake serializationinfo for dealing with non-ISerializable types.
	/// </summary>
	internal class SimpleWrapper : ISerializationInfo
	{
		SerializationInfo original;
		Type typeInfo;
		/// <summary>
		/// Names present when the wrapper was built; getters read only these, so values added later
		/// through AddValue are not returned by them.
		/// </summary>
		HashSet<string> initialKeySet = new HashSet<string>();

		public SimpleWrapper(SerializationInfo original, Type typeInfo)
		{
			// Enumerating once up front gives each getter a presence test, so a missing name
			// yields the default without calling the wrapped getter.
			SerializationInfoEnumerator enumerator = original.GetEnumerator();
			while(enumerator.MoveNext())
			{
				SerializationEntry entry = enumerator.Current;
				initialKeySet.Add(entry.Name);
			}
			this.original = original;
			this.typeInfo = typeInfo;
		}
		#region ISerializationInfo Members
		public Type GetVersionTypingInfo()
		{
			return typeInfo;
		}

		public void AddValue(string name, bool val)
		{
			original.AddValue(name, val);
		}

		public void AddValue(string name, byte val)
		{
			original.AddValue(name, val);
		}

		public void AddValue(string name, char val)
		{
			original.AddValue(name, val);
		}

		public void AddValue(string name, DateTime val)
		{
			original.AddValue(name, val);
		}

		public void AddValue(string name, decimal val)
		{
			original.AddValue(name, val);
		}

		public void AddValue(string name, double val)
		{
			original.AddValue(name, val);
		}

		public void AddValue(string name, short val)
		{
			original.AddValue(name, val);
		}

		public void AddValue(string name, int val)
		{
			original.AddValue(name, val);
		}

		public void AddValue(string name, long val)
		{
			original.AddValue(name, val);
		}

		public void AddValue(string name, object val)
		{
			original.AddValue(name, val);
		}

		public void AddValue(string name, sbyte val)
		{
			original.AddValue(name, val);
		}

		public void AddValue(string name, float val)
		{
			original.AddValue(name, val);
		}

		public void AddValue(string name, ushort val)
		{
			original.AddValue(name, val);
		}

		public void AddValue(string name, uint val)
		{
			original.AddValue(name, val);
		}

		public void AddValue(string name, ulong val)
		{
			original.AddValue(name, val);
		}

		/// <summary>
		/// Stored through the object overload of the wrapped info; the type argument is not passed
		/// on.
		/// </summary>
		public void AddValue(string name, object val, Type type)
		{
			original.AddValue(name, val);
		}

		/// <summary>
		/// A missing or unreadable name gives false; the other single-argument getters likewise
		/// fall back to zero, an empty DateTime, null or default(T).
		/// </summary>
		public bool GetBoolean(string name)
		{
			return GetBoolean(name, false);
		}

		public T GetValue<T>(string name)
		{
			return GetValue<T>(name, default(T));
		}

		public bool GetBoolean(string name, bool defaultValue)
		{
			
			// Conversion failures from the wrapped info are swallowed, so a present but
			// incompatible entry also returns defaultValue.
			try
			{
				if (initialKeySet.Contains(name))
				{
					return original.GetBoolean(name);
				}
			}
			catch
			{
			}

			return defaultValue;
		}

		public byte GetByte(string name)
		{
			return GetByte(name, 0);
		}

		public byte GetByte(string name, byte defaultValue)
		{
			try
			{
				if (initialKeySet.Contains(name))
				{
					return original.GetByte(name);
				}
			}
			catch { }

			return defaultValue;
		}

		public char GetChar(string name)
		{
			return GetChar(name, (char)0);
		}

		public char GetChar(string name, char defaultValue)
		{
			try
			{
				if (initialKeySet.Contains(name))
				{
					return original.GetChar(name);
				}
			}
			catch { }

			return defaultValue;
		}

		public DateTime GetDateTime(string name)
		{
			return GetDateTime(name, new DateTime());
		}

		public DateTime GetDateTime(string name, DateTime defaultValue)
		{
			try
			{
				if (initialKeySet.Contains(name))
				{
					return original.GetDateTime(name);
				}
			}
			catch { }

			return defaultValue;
		}

		public decimal GetDecimal(string name)
		{
			return GetDecimal(name, (decimal)0);
		}

		public decimal GetDecimal(string name, decimal defaultValue)
		{
			try
			{
				if (initialKeySet.Contains(name))
				{
					return original.GetDecimal(name);
				}
			}
			catch
			{
			}

			return defaultValue;
		}

		public double GetDouble(string name)
		{
			return GetDouble(name, 0.0);
		}

		public double GetDouble(string name, double defaultValue)
		{
			try
			{
				if (initialKeySet.Contains(name))
				{
					return original.GetDouble(name);
				}
			}
			catch { }

			return defaultValue;
		}

		/// <summary>
		/// Enumerates the wrapped info directly, so unlike the getters it also shows entries added
		/// after construction.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator()
		{
			return original.GetEnumerator();
		}

		public short GetInt16(string name)
		{
			return GetInt16(name, 0);
		}

		public short GetInt16(string name, short defaultValue)
		{
			try
			{
				if (initialKeySet.Contains(name))
				{
					return original.GetInt16(name);
				}
			}
			catch { }

			return defaultValue;
		}

		public int GetInt32(string name)
		{
			return GetInt32(name, 0);
		}

		public int GetInt32(string name, int defaultValue)
		{
			try
			{
				if (initialKeySet.Contains(name))
				{
					return original.GetInt32(name);
				}
			}
			catch { }

			return defaultValue;
		}

		public long GetInt64(string name)
		{
			return GetInt64(name, 0);
		}

		public long GetInt64(string name, long defaultValue)
		{
			try
			{
				if (initialKeySet.Contains(name))
				{
					return original.GetInt64(name);
				}
			}
			catch { }

			return defaultValue;
		}

		public sbyte GetSByte(string name)
		{
			return GetSByte(name, 0);
		}

		public sbyte GetSByte(string name, sbyte defaultValue)
		{
			try
			{
				if (initialKeySet.Contains(name))
				{
					return original.GetSByte(name);
				}
			}
			catch { }

			return defaultValue;
		}

		public float GetSingle(string name)
		{
			return GetSingle(name, 0.0f);
		}

		public float GetSingle(string name, float defaultValue)
		{
			try
			{
				if (initialKeySet.Contains(name))
				{
					return original.GetSingle(name);
				}
			}
			catch { }

			return defaultValue;
		}

		public ushort GetUInt16(string name)
		{
			return GetUInt16(name, 0);
		}

		public ushort GetUInt16(string name, ushort defaultValue)
		{
			try
			{
				if (initialKeySet.Contains(name))
				{
					return original.GetUInt16(name);
				}
			}
			catch { }

			return defaultValue;
		}

		public uint GetUInt32(string name)
		{
			return GetUInt32(name, 0);
		}

		public uint GetUInt32(string name, uint defaultValue)
		{
			try
			{
				if (initialKeySet.Contains(name))
				{
					return original.GetUInt32(name);
				}
			}
			catch { }

			return defaultValue;
		}

		public ulong GetUInt64(string name)
		{
			return GetUInt64(name, 0);
		}

		public ulong GetUInt64(string name, ulong defaultValue)
		{
			try
			{
				if (initialKeySet.Contains(name))
				{
					return original.GetUInt64(name);
				}
			}
			catch { }

			return defaultValue;
		}

		public object GetValue(string name, Type type)
		{
			return GetValue(name, type, null);
		}

		public object GetValue(string name, Type type, object defaultValue)
		{
			try
			{
				if (initialKeySet.Contains(name))
				{
					return original.GetValue(name, type);
				}
			}
			catch (Exception)
			{
			}
			return defaultValue;
		}

		public T GetValue<T>(string name, T defaultValue)
		{
			// The default passes through object and is cast back to T.
			return (T)GetValue(name, typeof(T), defaultValue);
		}

		public string GetString(string name)
		{
			return GetString(name, null);
		}

		public string GetString(string name, string defaultValue)
		{
			try
			{
				if (initialKeySet.Contains(name))
				{
					return original.GetString(name);
				}
			}
			catch { }

			return defaultValue;
		}

		/// <summary>
		/// Forwards to the wrapped info, changing the type recorded for the serialized object.
		/// </summary>
		public void SetType(Type type)
		{
			original.SetType(type);
		}
		#endregion
	}

	/// <summary>
	/// Record of an upgrader with the type and version it belongs to; the fields are set only in
	/// the constructor and exposed read-only.
	/// </summary>
	internal class UpgradePathElement
	{
		Type type;
		Version versionNumber;
		ObjectUpgrader upgrader;

		public UpgradePathElement(Type type, Version versionNumber, ObjectUpgrader upgrader)
		{
			this.type = type;
			this.versionNumber = versionNumber;
			this.upgrader = upgrader;
		}

		public Type Type { get { return type; } }

		public Version VersionNumber { get { return versionNumber; } }

		public ObjectUpgrader Upgrader { get { return upgrader; } }
	}
}

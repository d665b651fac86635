using System;
using System.Runtime.Serialization;

namespace R3.Avalanche.Utils
{
	/// <summary>
	/// The shape of SerializationInfo that versioned ISerializable types read and write through
	/// (see Versioning): getters that return a default for a key that is missing.
	/// </summary>
	public interface ISerializationInfo
	{
		Type GetVersionTypingInfo();
		void AddValue(string name, bool val);
		void AddValue(string name, byte val);
		void AddValue(string name, char val);
		void AddValue(string name, DateTime val);
		void AddValue(string name, decimal val);
		void AddValue(string name, double val);
		void AddValue(string name, short val);
		void AddValue(string name, int val);
		void AddValue(string name, long val);
		void AddValue(string name, object val);
		void AddValue(string name, sbyte val);
		void AddValue(string name, float val);
		void AddValue(string name, ushort val);
		void AddValue(string name, uint val);
		void AddValue(string name, ulong val);
		/// <summary>
		/// As with SerializationInfo, the value is recorded under the given Type rather than its
		/// runtime type.
		/// </summary>
		void AddValue(string name, object val, Type type);
		bool GetBoolean(string name);
		T GetValue<T>(string name);
		/// <summary>
		/// Overloads taking defaultValue return it when the name is missing, so data written before
		/// a field existed can still be read.
		/// </summary>
		bool GetBoolean(string name, bool defaultValue);
		byte GetByte(string name);
		byte GetByte(string name, byte defaultValue);
		char GetChar(string name);
		char GetChar(string name, char defaultValue);
		DateTime GetDateTime(string name);
		DateTime GetDateTime(string name, DateTime defaultValue);
		decimal GetDecimal(string name);
		decimal GetDecimal(string name, decimal defaultValue);
		double GetDouble(string name);
		double GetDouble(string name, double defaultValue);
		/// <summary>
		/// Returns a plain IEnumerator, so callers cannot rely on the typed enumerator that
		/// SerializationInfo provides.
		/// </summary>
		System.Collections.IEnumerator GetEnumerator();
		short GetInt16(string name);
		short GetInt16(string name, short defaultValue);
		int GetInt32(string name);
		int GetInt32(string name, int defaultValue);
		long GetInt64(string name);
		long GetInt64(string name, long defaultValue);
		sbyte GetSByte(string name);
		sbyte GetSByte(string name, sbyte defaultValue);
		float GetSingle(string name);
		float GetSingle(string name, float defaultValue);
		ushort GetUInt16(string name);
		ushort GetUInt16(string name, ushort defaultValue);
		uint GetUInt32(string name);
		uint GetUInt32(string name, uint defaultValue);
		ulong GetUInt64(string name);
		ulong GetUInt64(string name, ulong defaultValue);
		object GetValue(string name, Type type);
		object GetValue(string name, Type type, object defaultValue);
		T GetValue<T>(string name, T defaultValue);
		string GetString(string name);
		string GetString(string name, string defaultValue);
		/// <summary>
		/// As on SerializationInfo, this changes the type recorded for deserialization, not the
		/// object being written.
		/// </summary>
		void SetType(Type type);
	}
}

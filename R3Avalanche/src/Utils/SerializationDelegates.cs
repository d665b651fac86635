using System;

namespace R3.Avalanche.Utils
{
	/// <summary>
	/// Resolves a type from its assembly and type names; false when it can't.
	/// </summary>
	public delegate bool TypeResolverMethod(string assemblyName, string typeName, out Type result);

	/// <summary>
	/// Compares two values for equality.
	/// </summary>
	public delegate bool EqualityDelegate(object left, object right);

	/// <summary>
	/// Resolves a type from its name (with or without the assembly); null when it can't.
	/// </summary>
	public interface ITypeResolver
	{
		Type ResolveType(string typeName);
	}

	/// <summary>
	/// Upgrades the stored values of an object written by an older version into the values that
	/// the next version reads (registered through UpgradePathRegister, applied by Versioning).
	/// </summary>
	public abstract class ObjectUpgrader
	{
		public abstract ISerializationInfo constructNewVersion(ISerializationInfo info, System.Runtime.Serialization.StreamingContext context);
	}
}

using System;

namespace R3.Avalanche.Extensibility.Reporting
{
	/// <summary>
	/// Marks a class whose text form lists its properties.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
	public sealed class ToStringAttribute : Attribute
	{
	}

	/// <summary>
	/// Leaves a property out of its class's text form.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = false)]
	public sealed class IgnoreDuringToStringAttribute : Attribute
	{
	}
}

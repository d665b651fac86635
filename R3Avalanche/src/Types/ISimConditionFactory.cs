using System;
using System.Collections.Generic;
using System.Xml;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Instantiates, checks and manipulate ISimConditions.
	/// </summary>
	public interface ISimConditionFactory
	{
		/// <summary>
		/// Technical (stable) identifier for our critter
		/// </summary>
		string ProviderId { get; }

		/// <summary>
		/// Get a comprehensive list of the available SimCondition classes,
		/// with all of their metadata.
		/// </summary>
		List<SimConditionInfo> SupportedConditions { get; }

		/// <summary>
		/// True iff conditionType is supported.
		/// Does not accept iff the condition is unknown or there are conditions that individually accept that type, or if the type is unknown..
		/// </summary>
		bool IsConditionSupported(Type conditionType);

		/// <summary>
		/// True iff the condition of conditionType is supported by this Provider.
		/// This could happen if the Provider finds an unknown condition type to work with, or if it's already known it doesn't
		/// operate on the Provider-specific attributes offered.
		/// </summary>
		bool IsConditionSupported(ISimCondition condition);

		/// <summary>
		/// Instantiate one of these against a command-line entry, via reflection
		/// </summary>
		ISimCondition CreateCondition(Type conditionType);

		/// <summary>
		/// Create a new SimCondition instance identified by a condition name, with a given UI component
		/// associated to that condition through its IFactory interface.
		/// </summary>
		ISimCondition CreateCondition(string provider, string conditionName, string xmlParameters);

		/// <summary>
		/// Serialize a SimCondition into an XML fragment that can safely be ported from one place/content editing
		/// session/time to another.
		/// </summary>
		String ExportCondition(ISimCondition condition, XmlWriterSettings writerSettings, List<string> filesToExport);

		/// <summary>
		/// Instantiate the editor class for this condition type.
		/// </summary>
		ISimConditionEditor CreateConditionEditor(ISimCondition condition);
	}
}

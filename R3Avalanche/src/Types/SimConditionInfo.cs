/*
 * An immutable descriptor for one kind of condition. It holds the provider, name, description and
 * runtime type, plus the delegates that create an empty instance, read one from XML, write one to
 * XML and build its editor. Every field is set once, in the constructor.
 */
using System;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	[Serializable]
	public class SimConditionInfo
	{
		public readonly string Provider;
		public readonly string Name;
		public readonly string Description;
		public readonly Type ConditionType;
		public readonly CreateEmptyConditionDelegate CreateEmpty;
		public readonly CreateConditionFromXmlDelegate CreateFromXml;
		public readonly ExportConditionToXmlDelegate ExportToXml;
		public readonly CreateConditionEditorDelegate CreateEditor;

		public SimConditionInfo(string provider, string name, string description, Type conditionType,
			CreateEmptyConditionDelegate createEmpty, CreateConditionFromXmlDelegate createFromXml,
			ExportConditionToXmlDelegate exportToXml, CreateConditionEditorDelegate createEditor)
		{
			Provider = provider;
			Name = name;
			Description = description;
			ConditionType = conditionType;
			CreateEmpty = createEmpty;
			CreateFromXml = createFromXml;
			ExportToXml = exportToXml;
			CreateEditor = createEditor;
		}
	}
}

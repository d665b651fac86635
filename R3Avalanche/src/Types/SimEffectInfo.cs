/*
 * An immutable descriptor for one kind of effect. It holds the provider, name, description and
 * runtime type, plus the delegates that create an empty instance, read one from XML, write one to
 * XML and build its editor. Every field is set once, in the constructor.
 */
using System;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	[Serializable]
	public class SimEffectInfo
	{
		public readonly string Provider;
		public readonly string Name;
		public readonly string Description;
		public readonly Type EffectType;
		public readonly CreateEmptyEffectDelegate CreateEmpty;
		public readonly CreateEffectFromXmlDelegate CreateFromXml;
		public readonly ExportEffectToXmlDelegate ExportToXml;
		public readonly CreateEffectEditorDelegate CreateEditor;

		public SimEffectInfo(string provider, string name, string description, Type effectType,
		                     CreateEmptyEffectDelegate createEmpty, CreateEffectFromXmlDelegate createFromXml,
		                     ExportEffectToXmlDelegate exportToXml, CreateEffectEditorDelegate createEditor)
		{
			Provider = provider;
			Name = name;
			Description = description;
			EffectType = effectType;
			CreateEmpty = createEmpty;
			CreateFromXml = createFromXml;
			ExportToXml = exportToXml;
			CreateEditor = createEditor;
		}
	}
}

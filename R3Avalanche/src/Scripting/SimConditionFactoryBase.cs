using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;

using R3.Avalanche.Types;
using R3.Avalanche.Utils;


namespace R3.Avalanche.Scripting
{

	/// <summary>
	/// Base clase defining common functionality implemented by all condition factories used
	/// for creating and converting XML to <see cref="ISimCondition"/>.
	/// </summary>
	public abstract class SimConditionFactoryBase : ISimConditionFactory
	{
		#region common xml strings
		/// <summary>
		/// Element and attribute names shared by condition XML; parseCommon reads Condition, Type
		/// and Negated through these.
		/// </summary>
		public const string CONDITION_XML_NAME = "Condition";
		public const string CONDITION_XML_PROVIDER = "Provider";
		public const string CONDITION_XML_TYPE = "Type";
		public const string CONDITION_XML_NEGATED = "Negated";
		#endregion

		string providerId;

		readonly List<SimConditionInfo> supportedConditions;

		/// <summary>
		/// The list is stored as given, not copied, so later changes to it change which conditions
		/// this factory supports.
		/// </summary>
		protected SimConditionFactoryBase(string providerId,
			List<SimConditionInfo> supportedConditions)
		{
			this.providerId = providerId;
			this.supportedConditions = supportedConditions;
		}

		#region ISimConditionFactory

		/// <summary>
		/// Returns the conditions provider Id.
		/// </summary>
		public string ProviderId { get { return providerId; } }

		/// <summary>
		/// Returns the list of supported conditions.
		/// </summary>
		public List<SimConditionInfo> SupportedConditions { get { return supportedConditions; } }

		/// <summary>
		/// Returns whether or not the factory currently supports the specified condition type.
		/// </summary>
		/// <param name="conditionType">Condition type to determine support for.</param>
		/// <returns><c>true</c> if the condition is supported, <c>false</c> otherwise.</returns>
		public virtual bool IsConditionSupported(Type conditionType)
		{
			// Matching is by exact type, so a subclass of a supported condition type is reported
			// as unsupported.
			foreach(SimConditionInfo supported in SupportedConditions)
			{
				if(supported.ConditionType == conditionType)
					return true;
			}

			return false;
		}		

		/// <summary>
		/// Returns whether or not the factory currently supports the specified condition type.
		/// </summary>
		/// <param name="simCondition">Condition to determine support for.</param>
		/// <returns><c>true</c> if the condition is supported, <c>false</c> otherwise.</returns>
		public virtual bool IsConditionSupported(ISimCondition simCondition)
		{
			foreach (SimConditionInfo supported in SupportedConditions)
			{
				if (supported.ConditionType == simCondition.GetType())
					return true;
			}

			return false;
		}

		/// <summary>
		/// Instantiates an empty condition based on the provided type.
		/// </summary>
		/// <param name="conditionType">Condition type to instantiate.</param>
		/// <returns>Instantiated condition. Throws an <see cref="ArgumentException"/> if the type is unsupported.</returns>
		public virtual ISimCondition CreateCondition(Type conditionType)
		{
			foreach (SimConditionInfo conditionInfo in SupportedConditions)
			{
				if (conditionType == conditionInfo.ConditionType)
				{
					// Every condition created here carries this factory's provider id, whatever
					// the info's creator set on it.
					var condition = conditionInfo.CreateEmpty();
					condition.Provider = providerId;
					return condition;
				}
			}

			throw new ArgumentException(string.Format("The {0} condition factory cannot create conditions of type \"{1}\"", ProviderId, conditionType), "conditionType");
		}

		/// <summary>
		/// Instantiates a condition based on the provided name and xml parameters.
		/// </summary>
		/// <param name="provider">Condition provider, must match this factory's provider id.</param>
		/// <param name="conditionName">Name of the condition to instantiate.</param>
		/// <param name="xmlParameters"><see cref="XmlDocument"/> string representing the condition to instantiate.</param>
		/// <returns>Instantiated condition. Throws an <see cref="ArgumentException"/> if the condition is unsupported.</returns>
		public virtual ISimCondition CreateCondition(string provider, string conditionName, string xmlParameters)
		{
			// The provider must equal ProviderId exactly (ordinal, case-sensitive); a mismatch
			// throws before any name lookup is attempted.
			if (provider != ProviderId)
				throw new ArgumentException(string.Format("The {0} conditions factory was invoked with the {1} provider id:", ProviderId, provider), "provider");

			foreach (SimConditionInfo conditionInfo in SupportedConditions)
			{
				// The first info with a matching Name wins; a later info with the same name is
				// never reached.
				if (conditionName == conditionInfo.Name)
				{
					var condition = conditionInfo.CreateFromXml(conditionInfo.Name, xmlParameters);
					condition.Provider = providerId;
					return condition;
				}
			}

			throw new ArgumentException(string.Format("The {0} condition factory cannot create conditions of type \"{1}\"", ProviderId, conditionName), "conditionName");
		}

		/// <summary>
		/// Instantiates a new <see cref="XmlDocument"/> string representing the provided condition.
		/// </summary>
		/// <param name="condition">Condition to transform into xml string.</param>
		/// <param name="filesToExport">List of filenames related to this condition.</param>
		/// <returns><c>string</c> of an <see cref="XmlDocument"/> representing the provided condition.
		/// Throws an <see cref="ArgumentException"/> if the condition is unsupported.</returns>
		public virtual string ExportCondition(ISimCondition condition, XmlWriterSettings writerSettings, List<string> filesToExport)
		{
			// Export is chosen by the condition's runtime type, not by its Provider value.
			foreach (SimConditionInfo conditionInfo in SupportedConditions)
			{
				if (condition.GetType() == conditionInfo.ConditionType)
					return conditionInfo.ExportToXml(conditionInfo.Name, condition, writerSettings, filesToExport);
			}

			throw new ArgumentException(string.Format("The {0} conditions factory cannot export conditions of type \"{1}\"", ProviderId, condition.GetType().Name), "condition");
		}

		/// <summary>
		/// Instantiates an <see cref="ISimConditionEditor"/> for the provided condition.
		/// </summary>
		/// <param name="condition">Condition to create an editor for.</param>
		/// <returns>Condition Editor. Throws an <see cref="ArgumentException"/> if the condition is unsupported.</returns>
		public virtual ISimConditionEditor CreateConditionEditor(ISimCondition condition)
		{
			foreach (SimConditionInfo conditionInfo in SupportedConditions)
			{
				if (condition.GetType() == conditionInfo.ConditionType)
					return conditionInfo.CreateEditor();
			}

			throw new ArgumentException(string.Format("The {0} conditions factory cannot create an editor for conditions of type \"{1}\"", ProviderId, condition.GetType().Name), "condition");
		}

		#endregion ISimConditionFactory

		/// <summary>
		/// Converts the top level of the given xml to a condition.
		/// </summary>
		/// <param name="navigator">Navigator pointing to the root node associated with the given condition.</param>
		/// <param name="conditionType">Condition type required by xml node.</param>
		/// <param name="negated">Whether the condition is negated.</param>
		protected static void parseCommon(XPathNavigator navigator, string conditionType, out bool negated)
		{
			// Only an unqualified Condition child counts. On success the navigator is left on that
			// element, so the caller continues parsing from there; otherwise this throws.
			if (!navigator.MoveToChild(CONDITION_XML_NAME, string.Empty)) throw new ArgumentException("Xml doesn't contain a Condition");

			// A missing Type attribute yields null, which fails the comparison for any non-null
			// conditionType.
			var type = XmlUtils.GetAttributeString(navigator, CONDITION_XML_TYPE, null);
			if (type != conditionType) throw new ArgumentException(string.Format("Xml contains a condition of the wrong type: {0} != {1}", type, conditionType),
				"xmlParameters");

			// Negated is false when the attribute is absent.
			negated = XmlUtils.GetAttributeBool(navigator, CONDITION_XML_NEGATED, false);
		}
	}
}

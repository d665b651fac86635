/*
 * Lets DataContract serialization carry types the default resolver does not know. It names such a
 * type by its CLR full name and its assembly full name, and maps that name back to a Type through
 * TypeResolutionCache.
 */
#region Using

using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml;
using R3.Avalanche.Utils;

#endregion

namespace R3.Avalanche.Types {
	/// <summary>
	/// 
	/// </summary>
	public class RootDataContractResolver : DataContractResolver {
		/// <summary>
		/// 
		/// </summary>
		/// <param name="dataContractType"></param>
		/// <param name="declaredType"></param>
		/// <param name="knownTypeResolver"></param>
		/// <param name="typeName"></param>
		/// <param name="typeNamespace"></param>
		/// <returns></returns>
		public override bool TryResolveType(Type dataContractType, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace) {
			{
				// Known types keep their normal contract name. The CLR identity is written only
				// when the default resolver declines.
				if (!knownTypeResolver.TryResolveType(dataContractType, declaredType, null, out typeName, out typeNamespace)) {
					XmlDictionary dictionary = new XmlDictionary();
					typeName = dictionary.Add(dataContractType.FullName);
					typeNamespace = dictionary.Add(dataContractType.Assembly.FullName);
				}
				// Returns true in both cases, so every type passed in gets a name.
				return true;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="typeName"></param>
		/// <param name="typeNamespace"></param>
		/// <param name="declaredType"></param>
		/// <param name="knownTypeResolver"></param>
		/// <returns></returns>
		public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver) {
			Type type = knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null);
			if (type == null) {
				// Rebuilds an assembly-qualified name. For example, type name "Ns.Widget" and
				// namespace "Lib, …" (an assembly full name) give "Ns.Widget, Lib, …", which is
				// the form TryResolveType produces.
				return TypeResolutionCache.GetType(typeName + ", " + typeNamespace);
			} else {
				return type;
			}
		}
	}
}

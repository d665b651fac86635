/*
 * Describes one update package and converts it to and from two forms. The first is indented XML
 * through the UpdatePackageDetailsXml mirror, which holds Version and ReleaseDate as text and
 * Details as a CustomKeyValue list. Reading the XML rebuilds the object through the constructor,
 * so the same checks apply. The second form is a byte array through SerializeUtils, where resolver
 * limits which type names may be loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using R3.Avalanche.Utils;

namespace R3.UpdateSystem
{
	[Serializable]
	public class UpdatePackageDetails
	{
		public readonly String PackageID;
		public readonly String PackageType;
		public readonly String PackageName;
		public readonly Version Version;
		public readonly List<String> ProductID;
		public readonly String Description;
		public readonly DateTime ReleaseDate;
		public readonly String FeatureID;

		internal readonly String SetupFile;

		public Dictionary<String, String> Details;

		/// <summary>
		/// Requires the ID, type, name, setup file, feature ID and a non-empty product list;
		/// version, release date and description are not checked, and a null description becomes an
		/// empty string.
		/// </summary>
		public UpdatePackageDetails(String packageID, String packageType, String packageName, Version version,
			String setupFile, List<String> productID, String description, DateTime releaseDate, String featureID)
		{
			if (String.IsNullOrEmpty(packageID))
			{
				throw new ArgumentException("Package ID can't be empty.");
			}

			if (String.IsNullOrEmpty(packageType))
			{
				throw new ArgumentException("Package Type can't be empty.");
			}

			if (String.IsNullOrEmpty(packageName))
			{
				throw new ArgumentException("Package Name can't be empty.");
			}

			if (String.IsNullOrEmpty(setupFile))
			{
				throw new ArgumentException("Setup file can't be empty.");
			}

			if (productID == null || productID.Count == 0)
			{
				throw new ArgumentException("Product ID can't be empty.");
			}

			if (String.IsNullOrEmpty(featureID))
			{
				throw new ArgumentException("Feature ID can't be empty.");
			}

			this.PackageID = packageID;
			this.PackageType = packageType;
			this.PackageName = packageName;
			this.Version = version;
			// The caller's list is stored as given, so later changes to it show through this
			// readonly field.
			this.ProductID = productID;
			this.Description = description ?? "";
			this.FeatureID = featureID;
			this.ReleaseDate = releaseDate;
			this.SetupFile = setupFile;

			this.Details = new Dictionary<string, string>();
		}

		/// <summary>
		/// Serializes the mirror type because XmlSerializer needs a parameterless constructor and
		/// settable members. Disposing the XmlTextWriter flushes it into textWriter before its text
		/// is taken.
		/// </summary>
		public String ToXml()
		{
			var serializer = new XmlSerializer(typeof (UpdatePackageDetailsXml));
			StringWriter textWriter = new StringWriter();
			using (var xmlWriter = new XmlTextWriter(textWriter))
			{
				xmlWriter.Formatting = Formatting.Indented;
				serializer.Serialize(xmlWriter, new UpdatePackageDetailsXml(this));
			}
			return textWriter.ToString();
		}

		public static UpdatePackageDetails FromXml(String xmlString)
		{
			var serializer = new XmlSerializer(typeof (UpdatePackageDetailsXml));
			using (var xmlReader = new XmlTextReader(new StringReader(xmlString)))
			{
				// With no resolver the reader does not fetch external DTDs or entities referenced
				// by the XML.
				xmlReader.XmlResolver = null;
				// Checks run in the constructor that GeneratePackageDetails calls, so XML missing
				// a required field raises ArgumentException.
				return ((UpdatePackageDetailsXml) (serializer.Deserialize(xmlReader))).GeneratePackageDetails();
			}
		}

		public byte[] ToData()
		{
			return SerializeUtils.ToByteArray(this);
		}

		/// <summary>
		/// The cast throws InvalidCastException if the bytes held another type.
		/// </summary>
		public static UpdatePackageDetails FromData(Byte[] binValue)
		{
			var objectValue = SerializeUtils.FromByteArray(binValue, resolver);
			return (UpdatePackageDetails)(objectValue);
		}

		/// <summary>
		/// Type filter for SerializeUtils.FromByteArray, where true with a set result accepts a
		/// name. The two own types match by suffix, so a name such as
		/// Other.Namespace.UpdatePackageDetails still maps here. Other names must resolve through
		/// TypeResolutionCache to a type allowed by isPackageDetailsMemberType. If they don't,
		/// result is null, Devel.DebuggerBreak is called and false is returned.
		/// </summary>
		private static bool resolver(String assemblyName, String typeName, out Type result)
		{
			if (typeName.EndsWith(typeof(UpdatePackageDetails).Name))
			{
				result = typeof(UpdatePackageDetails);
				return true;
			}

			if (typeName.EndsWith(typeof(InternalStringComparer).Name))
			{
				result = typeof(InternalStringComparer);
				return true;
			}

			result = TypeResolutionCache.GetType(typeName);
			if (result != null && !isPackageDetailsMemberType(result))
			{
				result = null;
			}
			if (result == null)
			{
				Devel.DebuggerBreak();
			}
			return result != null;
		}

		/// <summary>
		/// Allows the field types, the Details dictionary with the KeyValuePair array a Dictionary
		/// uses when serialized, the default string equality comparer, and any StringComparer
		/// subclass.
		/// </summary>
		private static bool isPackageDetailsMemberType(Type type)
		{
			return type == typeof(String) || type == typeof(String[]) || type == typeof(Version) || type == typeof(DateTime)
				|| type == typeof(List<String>) || type == typeof(Dictionary<String, String>)
				|| type == typeof(KeyValuePair<String, String>) || type == typeof(KeyValuePair<String, String>[])
				|| type == EqualityComparer<String>.Default.GetType() || typeof(StringComparer).IsAssignableFrom(type);
		}
	}

	/// <summary>
	/// Flat XML shape: public fields of types XmlSerializer can write, with Version and ReleaseDate
	/// as text.
	/// </summary>
	public class UpdatePackageDetailsXml
	{
		public String PackageID;
		public String PackageType;
		public String PackageName;
		public String Version;
		public List<String> ProductID;
		public String Description;
		public String ReleaseDate;
		public String FeatureID;
		public String SetupFile;
		public List<CustomKeyValue> AdditionalDetails;

		/// <summary>
		/// XmlSerializer needs this to create instances while reading.
		/// </summary>
		public UpdatePackageDetailsXml()
		{
		}

		public UpdatePackageDetailsXml(UpdatePackageDetails packageDetails)
		{
			PackageID = packageDetails.PackageID;
			PackageType = packageDetails.PackageType;
			PackageName = packageDetails.PackageName;
			Version = packageDetails.Version.ToString();
			ProductID = packageDetails.ProductID;
			Description = packageDetails.Description;
			// Invariant culture, so GeneratePackageDetails parses the text the same way whatever
			// the machine culture.
			ReleaseDate = packageDetails.ReleaseDate.ToString(System.Globalization.CultureInfo.InvariantCulture);
			FeatureID = packageDetails.FeatureID;
			SetupFile = packageDetails.SetupFile;
			AdditionalDetails = CustomKeyValue.FromDictionary(packageDetails.Details);
		}

		/// <summary>
		/// new Version and DateTime.Parse throw on malformed text before the constructor's checks
		/// run. The initializer then replaces the empty Details dictionary.
		/// </summary>
		public UpdatePackageDetails GeneratePackageDetails()
		{
			return new UpdatePackageDetails(PackageID, PackageType, PackageName, new Version(Version), SetupFile, ProductID,
								 Description, DateTime.Parse(ReleaseDate, System.Globalization.CultureInfo.InvariantCulture), FeatureID)
			{
				Details = CustomKeyValue.ToDictionary(AdditionalDetails)
			};
		}
	}

	/// <summary>
	/// Key/value pair with a parameterless constructor and settable properties, so XmlSerializer
	/// can carry dictionary entries as a list.
	/// </summary>
	[Serializable]
	public class CustomKeyValue
	{
		public CustomKeyValue()
		{
		}

		public CustomKeyValue(String key, String value)
		{
			Key = key;
			Value = value;
		}

		public String Key { get; set; }

		public String Value { get; set; }

		/// <summary>
		/// A null dictionary yields an empty list rather than null.
		/// </summary>
		public static List<CustomKeyValue> FromDictionary(Dictionary<String, String> dictionary)
		{
			var list = new List<CustomKeyValue>();
			if (dictionary != null)
			{
				foreach (var item in dictionary)
				{
					list.Add(new CustomKeyValue(item.Key, item.Value));
				}
			}
			return list;
		}

		/// <summary>
		/// Indexer assignment means a repeated key keeps its last value instead of throwing; a null
		/// key throws ArgumentNullException.
		/// </summary>
		public static Dictionary<String, String> ToDictionary(List<CustomKeyValue> list)
		{
			var dictionary = new Dictionary<String, String>();
			if (list != null)
			{
				foreach (var item in list)
				{
					dictionary[item.Key] = item.Value;
				}
			}
			return dictionary;
		}
	}

	/// <summary>
	/// Orders null before any string, for example Compare(null, "a") is -1, and otherwise uses
	/// culture-sensitive String.CompareTo. Equality and hashing use ordinal String.Equals and
	/// GetHashCode, with null hashing to 0.
	/// </summary>
	[Serializable]
	public class InternalStringComparer : StringComparer
	{

		public override int Compare(String x, String y)
		{
			if (x == null && y == null)
			{
				return 0;
			}

			if (x == null)
			{
				return -1;
			}

			if (y == null)
			{
				return 1;
			}

			return x.CompareTo(y);
		}

		public override bool Equals(String x, String y)
		{
			return String.Equals(x, y);
		}

		public override int GetHashCode(String obj)
		{
			return obj == null ? 0 : obj.GetHashCode();
		}
	}
}

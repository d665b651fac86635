/*
 * Builds and opens update packages: password-protected zip archives with the package details at
 * the root and the content under files/. PackageUpdate writes XML details and OldPackageUpdate
 * writes binary details, both through packageUpdate. ExtractUpdatePackageDetails reads back
 * whichever details entry is present, preferring XML. ExecuteUpdatePackage reads the details,
 * extracts the content to a new temp folder and starts the setup program there. Other helpers
 * convert additional info to and from JSON, product IDs to and from comma-separated text, and
 * dates to and from seconds since the Unix epoch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using Ionic.Zip;
using Ionic.Zlib;
using R3.Avalanche.Utils;

namespace R3.UpdateSystem
{
	public class UpdatePackager
	{
		public const String PACKAGE_FILE_EXTENSION = ".avupdate";
		private const String PACKAGE_PASSWORD = "PACKAGE_PASSWORD_PLACEHOLDER";
		private const String BINARY_PACKAGE_DETAILS_FILENAME = "_____PackageDetails_____.DAT";
		private const String XML_PACKAGE_DETAILS_FILENAME = "_____PackageDetails_____.XML";
		private const String PACKAGE_FILES_DIRECTORY = "Files";
		/// <summary>
		/// "Files" plus "/" lower-cased gives "files/", the archive prefix of the content folder,
		/// used to build the setup entry name.
		/// </summary>
		private static readonly String FILES_DIRECTORY_MARKER = String.Format("{0}/", PACKAGE_FILES_DIRECTORY).ToLower();

		public static void PackageUpdate(String outputPackageFile, UpdatePackageDetails details, String sourceContentDirectory)
		{
			packageUpdate(outputPackageFile, details, sourceContentDirectory, false);
		}

		public static void OldPackageUpdate(String outputPackageFile, UpdatePackageDetails details, String sourceContentDirectory)
		{
			packageUpdate(outputPackageFile, details, sourceContentDirectory, true);
		}

		/// <summary>
		/// Order matters: AddFile reads the details file from disk, so it is written to a temp
		/// folder first, and that folder is removed only after Save. A missing source directory is
		/// created empty, and the setup-file check then throws.
		/// </summary>
		private static void packageUpdate(String outputPackageFile, UpdatePackageDetails details, String sourceContentDirectory,
			Boolean useOldBinarySerialization)
		{
			ensureDirectoryExists(sourceContentDirectory);

			// SetupFile is relative to the content directory, the same relative path it will have
			// under files/ in the archive.
			var setupFile = Path.Combine(sourceContentDirectory, details.SetupFile);
			if (!File.Exists(setupFile))
			{
				throw new ArgumentException(String.Format("Setup file '{0}' doesn't exists.", setupFile));
			}

			var tempDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(tempDirectory);

			String tempPackageDetailsFile;
			if (!useOldBinarySerialization)
			{
				var xmlData = details.ToXml();
				tempPackageDetailsFile = Path.Combine(tempDirectory, XML_PACKAGE_DETAILS_FILENAME);
				File.WriteAllText(tempPackageDetailsFile, xmlData);
			}
			else
			{
				var binData = details.ToData();
				tempPackageDetailsFile = Path.Combine(tempDirectory, BINARY_PACKAGE_DETAILS_FILENAME);
				File.WriteAllBytes(tempPackageDetailsFile, binData);
			}

			using (var zip = new ZipFile())
			{
				zip.CompressionLevel = CompressionLevel.Level9;
				zip.Password = PACKAGE_PASSWORD;

				// An empty archive path puts the details file at the zip root, where
				// ExtractUpdatePackageDetails looks it up by name.
				zip.AddFile(tempPackageDetailsFile, "");

				// Places the whole content tree under files/, the prefix that extraction checks
				// and the folder it moves.
				zip.AddDirectory(sourceContentDirectory, "files");

				zip.Save(outputPackageFile);
			}

			// Cleanup failures are ignored so a package that was written is not reported as
			// failed.
			try
			{
				Directory.Delete(tempDirectory, true);
			}
			catch
			{ }
		}

		/// <summary>
		/// XML wins when both entries exist, and a zip with neither throws ArgumentException.
		/// </summary>
		public static UpdatePackageDetails ExtractUpdatePackageDetails(String inputPackageFile)
		{
			using (var zip = ZipFile.Read(inputPackageFile))
			{
				zip.Password = PACKAGE_PASSWORD;

				// Xml
				if (zip.ContainsEntry(XML_PACKAGE_DETAILS_FILENAME))
				{
					var entry = zip[XML_PACKAGE_DETAILS_FILENAME];

					using (var result = new MemoryStream())
					{
						entry.Extract(result);

						// A new stream over ToArray starts at position zero, whereas result is
						// left at its end after Extract.
						using (var ms = new MemoryStream(result.ToArray()))
						{
							var xmlData = new StreamReader(ms).ReadToEnd();
							return UpdatePackageDetails.FromXml(xmlData);
						}
					}
				}
				// Backward compatibility
				else if (zip.ContainsEntry(BINARY_PACKAGE_DETAILS_FILENAME))
				{
					var entry = zip[BINARY_PACKAGE_DETAILS_FILENAME];

					using (var result = new MemoryStream())
					{
						entry.Extract(result);

						using (var ms = new MemoryStream(result.ToArray()))
						{
							var data = new Byte[ms.Length];
							ms.Read(data, 0, data.Length);

							return UpdatePackageDetails.FromData(data);
						}
					}
				}
				else
				{
					throw new ArgumentException("Invalid package format.");
				}
			}
		}

		/// <summary>
		/// Failures in extraction or launch are wrapped in ArgumentException with the cause as
		/// inner exception; errors while reading the details are thrown unwrapped.
		/// </summary>
		public static void ExecuteUpdatePackage(String inputPackageFile)
		{
			var details = ExtractUpdatePackageDetails(inputPackageFile);

			var tempDirectory = generateTempDirectory();
			try
			{
				extractUpdatePackageToDirectory(tempDirectory, inputPackageFile, details.SetupFile);
				executeSetupFile(tempDirectory, details.SetupFile);
			}
			catch (Exception error)
			{
				throw new ArgumentException("Update package failed to be executed.", error);
			}
		}

		private static void executeSetupFile(String tempDirectory, String setupFile)
		{
			// Process.Start returns once the program is launched without waiting, and the
			// extracted files are left in place for it.
			var processStartInfo = new ProcessStartInfo(Path.Combine(tempDirectory, setupFile));

			Process.Start(processStartInfo);
		}

		/// <summary>
		/// Extracts everything into a second temp folder, then moves only the files subfolder to
		/// the destination, so the details file at the zip root does not end up beside the setup
		/// program.
		/// </summary>
		private static void extractUpdatePackageToDirectory(String destinationContentDirectory, String inputPackageFile,
			String setupExecutableFile)
		{
			if (Directory.Exists(destinationContentDirectory))
			{
				Directory.Delete(destinationContentDirectory);
			}

			using (var zip = ZipFile.Read(inputPackageFile))
			{
				zip.Password = PACKAGE_PASSWORD;

				// Example: a SetupFile of Setup.exe gives files/setup.exe; a package lacking that
				// entry fails before anything is extracted.
				var setupExecutableEntry = String.Format("{0}{1}", FILES_DIRECTORY_MARKER, setupExecutableFile).ToLower();
				if (!zip.ContainsEntry(setupExecutableEntry))
				{
					throw new ArgumentException(
						String.Format("Setup executable with entry '{0}' is not found.", setupExecutableEntry));
				}

				var tempDirectory = generateTempDirectory();
				zip.ExtractAll(tempDirectory);

				var extractedContentDirectory = Path.Combine(tempDirectory, "files");

				if (Directory.Exists(extractedContentDirectory))
				{
					Directory.Move(extractedContentDirectory, destinationContentDirectory);
				}

				try
				{
					Directory.Delete(tempDirectory, true);
				}
				catch
				{ }
			}
		}

		/// <summary>
		/// A new GUID makes each path distinct; the folder itself is not created here.
		/// </summary>
		private static String generateTempDirectory()
		{
			return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		}

		private static void ensureDirectoryExists(String targetDirectory)
		{
			if (!Directory.Exists(targetDirectory))
			{
				Directory.CreateDirectory(targetDirectory);
			}
		}

		[SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
		public static Dictionary<String, String> ConvertStringDataToAdditionalInfo(String additionalInfo)
		{
			// Expects a JSON object with string values, for example {"a":"1"} gives one entry a
			// mapped to 1.
			var jsonConvertor = new System.Web.Script.Serialization.JavaScriptSerializer();
			return jsonConvertor.Deserialize<Dictionary<String, String>>(additionalInfo);
		}

		[SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
		public static String ConvertAdditionalInfoToStringData(Dictionary<String, String> additionalInfo)
		{
			// A null dictionary is written as {}.
			additionalInfo = additionalInfo ?? new Dictionary<String, String>();

			var jsonConvertor = new System.Web.Script.Serialization.JavaScriptSerializer();
			return jsonConvertor.Serialize(additionalInfo);
		}

		/// <summary>
		/// Example: a and b give "a,b", and null gives an empty string; IDs containing commas would
		/// be split apart by SplitIDs.
		/// </summary>
		public static String JoinIDs(List<String> productIDs)
		{
			productIDs = productIDs ?? new List<String>();
			return String.Join(SEPARATOR_TOKEN, productIDs.ToArray());
		}

		private const String SEPARATOR_TOKEN = ",";

		/// <summary>
		/// Inverse of JoinIDs that also trims and drops blank items: " a, ,b " gives a and b.
		/// </summary>
		public static List<String> SplitIDs(String productIDs)
		{
			var items = productIDs.Split(new Char[] { ',' });
			if (items == null)
			{
				items = new String[0];
			}

			var list = new List<String>();
			foreach (var item in items)
			{
				var valueItem = item.Trim();
				if (!String.IsNullOrEmpty(valueItem))
				{
					list.Add(valueItem);
				}
			}

			return list;
		}

		private const String EQUAL_TOKEN = ":";

		/// <summary>
		/// Unix epoch in UTC; DateTime subtraction ignores Kind, so a local value is counted as if
		/// it were UTC.
		/// </summary>
		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// Example: one day after the epoch gives "86400"; fractional seconds appear after a
		/// period.
		/// </summary>
		public static String ConvertDateToString(DateTime dateValue)
		{
			var dateSpan = dateValue - Epoch;
			return dateSpan.TotalSeconds.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The result has Kind Utc, taken from Epoch; non-numeric text makes Double.Parse throw.
		/// </summary>
		public static DateTime ConvertStringToDate(String dateValueText)
		{
			var dateValueSeconds = Double.Parse(dateValueText, CultureInfo.InvariantCulture);
			return Epoch.AddSeconds(dateValueSeconds);
		}
	}

	/// <summary>
	/// Package fields held as flat strings and a size; the Formatted properties parse the text
	/// again on each access.
	/// </summary>
	[Serializable]
	public class UpdatePackageSharedInfo
	{
		public UpdatePackageSharedInfo()
		{
		}

		public UpdatePackageSharedInfo(String packageID, String packageType, String packageName, String packageVersion, String productIDs,
			String description, String releaseDate, String featureID, Int64 packageSizeInBytes)
		{
			this.PackageID = packageID;
			this.PackageType = packageType;
			this.PackageName = packageName;
			this.PackageVersion = packageVersion;
			this.ProductIDs = productIDs;
			this.Description = description;
			this.ReleaseDate = releaseDate;
			this.FeatureID = featureID;
			this.PackageSizeInBytes = packageSizeInBytes;
		}

		public String PackageID;
		public String PackageType;
		public String PackageName;
		public String PackageVersion;
		public String ProductIDs;
		public String Description;
		public String ReleaseDate;
		public String FeatureID;
		public Int64 PackageSizeInBytes;

		/// <summary>
		/// Parsed as invariant-culture text on every read; invalid text throws FormatException.
		/// </summary>
		public DateTime FormattedReleaseDate
		{
			get { return DateTime.Parse(this.ReleaseDate, CultureInfo.InvariantCulture); }
		}

		/// <summary>
		/// Version accepts two to four dot-separated numbers, such as "1.2.3"; other text throws.
		/// </summary>
		public System.Version FormattedVersion
		{
			get { return new System.Version(this.PackageVersion); }
		}
	}
}

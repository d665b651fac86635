using System.IO;
using Ionic.Zip;

namespace R3.Avalanche.Utils
{
	/// <summary>
	/// Zip archives (DotNetZip).
	/// </summary>
	public static class ZipUtils
	{
		public static void DecompressDirectory(string zipFile, string targetDirectory)
		{
			DecompressDirectory(zipFile, targetDirectory, null);
		}

		/// <summary>
		/// Extracts every entry below targetDirectory, overwriting; an empty password means none.
		/// </summary>
		public static void DecompressDirectory(string zipFile, string targetDirectory, string password)
		{
			FileUtils.EnsureDirectoryExists(targetDirectory);
			using (ZipFile zip = ZipFile.Read(zipFile))
			{
				if (!string.IsNullOrEmpty(password))
				{
					zip.Password = password;
				}
				zip.ExtractAll(targetDirectory, ExtractExistingFileAction.OverwriteSilently);
			}
		}
	}
}

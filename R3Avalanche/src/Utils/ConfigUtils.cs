using System;
using System.Configuration;
using System.IO;
using R3.Avalanche.Database.NH;

namespace R3.Avalanche.Utils
{
	/// <summary>
	/// Reads the program's appSettings.
	/// </summary>
	public static class ConfigUtils
	{
		/// <summary>
		/// The setting's value, or null when it is missing (logged when notifyIfNotExists). A
		/// value that starts with "." is a path relative to the executable's folder, and is made
		/// absolute when convertRelativePathToAbsolute.
		/// </summary>
		public static string GetConfig(string key, bool notify_if_not_exists = true, bool convert_relative_path_to_absolute = true)
		{
			string value = ConfigurationManager.AppSettings[key];
			if (value == null)
			{
				if (notify_if_not_exists)
				{
					DebugUtils.DebugWriteLine(string.Format("The setting '{0}' is missing from the configuration file.", key));
				}
				return null;
			}
			if (convert_relative_path_to_absolute && value.StartsWith("."))
			{
				value = Path.GetFullPath(Path.Combine(Utilities.ExecutableDirectory, value));
			}
			return value;
		}

		/// <summary>
		/// The database that the configuration file names under the connection string of this name:
		/// its provider name is the NHDBType. Null when there is none.
		/// </summary>
		public static R3.Avalanche.Database.NH.NHDBConfiguration GetDbConfig(string name)
		{
			ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[name];
			if (settings == null)
			{
				return null;
			}
			return new R3.Avalanche.Database.NH.NHDBConfiguration((R3.Avalanche.Database.NH.NHDBType)Enum.Parse(typeof(R3.Avalanche.Database.NH.NHDBType), settings.ProviderName, true), settings.ConnectionString);
		}

		public static bool IsAppSettingTrue(string key)
		{
			bool result;
			return bool.TryParse(GetConfig(key, false, false), out result) && result;
		}
	}
}

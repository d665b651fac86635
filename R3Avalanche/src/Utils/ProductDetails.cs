using System;
using System.Reflection;

namespace R3.Avalanche.Utils
{
	/// <summary>
	/// The names of the running product, set once at start (CoreUtils.DoStartUpCheck).
	/// </summary>
	public static class ProductDetails
	{
		public static string ApplicationName { get; set; }
		public static string ApplicationFriendlyName { get; set; }
		public static string ApplicationLauncherName { get; set; }
		public static string ApplicationLauncherDownloadLink { get; set; }
	}

	/// <summary>
	/// The program's version, and version ordering.
	/// </summary>
	public static class VersionUtils
	{
		/// <summary>
		/// The version of the entry executable (of this assembly when there is none, as in a
		/// test host).
		/// </summary>
		public static Version GetCurrentVersion()
		{
			Assembly assembly = Assembly.GetEntryAssembly() ?? typeof(VersionUtils).Assembly;
			return assembly.GetName().Version;
		}

		public static int CompareVersion(Version left, Version right)
		{
			if (left == null)
			{
				return right == null ? 0 : -1;
			}
			return left.CompareTo(right);
		}
	}

	/// <summary>
	/// Short text forms of Guids.
	/// </summary>
	public static class GuidUtils
	{
		/// <summary>
		/// A new Guid as 22 URL-safe characters.
		/// </summary>
		public static string NewShortGuidString()
		{
			return GetShortVersionOfGuid(Guid.NewGuid());
		}

		public static string GetShortVersionOfGuid(this Guid guid)
		{
			return Convert.ToBase64String(guid.ToByteArray()).Replace('/', '_').Replace('+', '-').TrimEnd('=');
		}

		/// <summary>
		/// The next Guid after this one, read as a 128-bit number; ids made from one id this way stay
		/// distinct and repeatable.
		/// </summary>
		public static Guid Increment(this Guid guid)
		{
			byte[] bytes = guid.ToByteArray();
			for (int i = bytes.Length - 1; i >= 0 && ++bytes[i] == 0; i--)
			{
			}
			return new Guid(bytes);
		}
	}
}

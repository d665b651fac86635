using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Autofac;

namespace R3.Avalanche.Utils
{
	/// <summary>
	/// General helpers shared by every part of the program: messages to the user, text, paths
	/// of the product's data, processes, waiting and retrying, and small network calls.
	/// </summary>
	public static class Utilities
	{
		private const string OBNOTIX_FOLDER = "Obnotix";
		private static readonly object globalConfigLock = new object();

		/// <summary>
		/// The program's dependency-injection scope, where the program has set one.
		/// </summary>
		public static ILifetimeScope LifetimeScope { get; set; }

		#region Messages to the user

		public static void ShowError(string message)
		{
			DebugUtils.DebugWriteLine(message);
			MessageBox.Show(message, ProductDetails.ApplicationFriendlyName ?? "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public static void ShowInfo(string message)
		{
			MessageBox.Show(message, ProductDetails.ApplicationFriendlyName ?? "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		public static DialogResult MessageBoxShow(string text, string caption)
		{
			return MessageBox.Show(text, caption);
		}

		public static DialogResult MessageBoxShow(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
		{
			return MessageBox.Show(text, caption, buttons, icon, defaultButton);
		}

		/// <summary>
		/// Asks a yes/no question in a message box that stays above other windows.
		/// </summary>
		public static bool ConfirmYesNoTopMost(string text, string caption)
		{
			using (Form owner = new Form { TopMost = true })
			{
				return MessageBox.Show(owner, text, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
			}
		}

		public static void SuspendPainting(Control control)
		{
			control.SuspendLayout();
		}

		public static void ResumePainting(Control control)
		{
			control.ResumeLayout(true);
			control.Invalidate(true);
		}

		#endregion

		#region Text

		public static void EnsureNonNullString(ref string value)
		{
			if (value == null)
			{
				value = "";
			}
		}

		/// <summary>
		/// The text cut to at most maxLength characters, the last three of them "..." when cut.
		/// </summary>
		public static string GetCappedString(this string text, int maxLength)
		{
			if (text == null || text.Length <= maxLength)
			{
				return text;
			}
			return maxLength <= 3 ? text.Substring(0, maxLength) : text.Substring(0, maxLength - 3) + "...";
		}

		/// <summary>
		/// The text cut to at most maxLength characters.
		/// </summary>
		public static string Truncate(this string text, int maxLength)
		{
			return text == null || text.Length <= maxLength ? text : text.Substring(0, maxLength);
		}

		/// <summary>
		/// The plain text of a secure string (null for null).
		/// </summary>
		public static string ToStringUnsecure(System.Security.SecureString secureString)
		{
			if (secureString == null)
			{
				return null;
			}
			IntPtr pointer = System.Runtime.InteropServices.Marshal.SecureStringToGlobalAllocUnicode(secureString);
			try
			{
				return System.Runtime.InteropServices.Marshal.PtrToStringUni(pointer);
			}
			finally
			{
				System.Runtime.InteropServices.Marshal.ZeroFreeGlobalAllocUnicode(pointer);
			}
		}

		public static string RemoveWhitespace(string text)
		{
			return text == null ? null : new string(text.Where(c => !char.IsWhiteSpace(c)).ToArray());
		}

		/// <summary>
		/// Line breaks become single spaces.
		/// </summary>
		public static string RemoveCarriageReturns(string text)
		{
			return text == null ? null : text.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');
		}

		public static string StringArrayToCommaSeparatedString(IEnumerable<string> values)
		{
			return values == null ? "" : string.Join(", ", values);
		}

		/// <summary>
		/// The values joined with ", " (empty ones left out when skipEmpty); emptyText when none
		/// is left.
		/// </summary>
		public static string StringArrayToCommaSeparatedString(IEnumerable<string> values, string emptyText, bool skipEmpty)
		{
			var kept = (values ?? new string[0]).Where(value => !skipEmpty || !string.IsNullOrEmpty(value)).ToArray();
			return kept.Length == 0 ? emptyText : string.Join(", ", kept);
		}

		public static string ObjectArrayToCommaSeparatedString(System.Collections.IEnumerable values)
		{
			return values == null ? "" : string.Join(", ", values.Cast<object>().Select(value => value == null ? "" : value.ToString()));
		}

		public static string[] CommaSeparatedStringToStringArray(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return new string[0];
			}
			return text.Split(',').Select(value => value.Trim()).Where(value => value.Length > 0).ToArray();
		}

		public static string StringListToMultilineString(IEnumerable<string> lines)
		{
			return lines == null ? "" : string.Join(Environment.NewLine, lines);
		}

		/// <summary>
		/// Splits a paragraph into its lines and groups them: a line that starts with one of
		/// listCharacters is an item of that character's list (the character and the spaces after
		/// it removed); other lines are grouped under ' '. Neighbouring lines of the same kind share
		/// one group.
		/// </summary>
		public static List<KeyValuePair<char, List<string>>> ConvertParagraphToList(string text, List<char> listCharacters)
		{
			var result = new List<KeyValuePair<char, List<string>>>();
			foreach (string rawLine in (text ?? "").Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None))
			{
				string line = rawLine.Trim();
				if (line.Length == 0)
				{
					continue;
				}
				char key = ' ';
				if (listCharacters != null && listCharacters.Contains(line[0]))
				{
					key = line[0];
					line = line.Substring(1).TrimStart();
				}
				if (result.Count == 0 || result[result.Count - 1].Key != key)
				{
					result.Add(new KeyValuePair<char, List<string>>(key, new List<string>()));
				}
				result[result.Count - 1].Value.Add(line);
			}
			return result;
		}

		/// <summary>
		/// True when text holds searchPhrase, ignoring case.
		/// </summary>
		public static bool IsSearchMatched(string text, string searchPhrase)
		{
			if (string.IsNullOrEmpty(searchPhrase))
			{
				return true;
			}
			return text != null && text.IndexOf(searchPhrase, StringComparison.OrdinalIgnoreCase) >= 0;
		}

		/// <summary>
		/// True when the filter is empty or any of the fields holds it, ignoring case.
		/// </summary>
		public static bool PassesFilter(string filterText, params string[] fields)
		{
			if (string.IsNullOrEmpty(filterText) || filterText.Trim().Length == 0)
			{
				return true;
			}
			return fields.Any(field => IsSearchMatched(field, filterText.Trim()));
		}

		/// <summary>
		/// A name that the file system accepts: each character that a file name can't hold becomes
		/// '_'.
		/// </summary>
		public static string ConvertToValidFileName(string name)
		{
			char[] invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
			return new string((name ?? "").Select(c => invalid.Contains(c) ? '_' : c).ToArray());
		}

		#endregion

		#region Values

		public static bool IsValueEqualsToAnyOf<T>(T value, IEnumerable<T> candidates)
		{
			return candidates.Contains(value);
		}

		public static bool IsArrayEqual<T>(T[] left, T[] right)
		{
			if (left == null || right == null)
			{
				return left == right;
			}
			return left.SequenceEqual(right);
		}

		/// <summary>
		/// The value between from and to at fraction (0 to 1) along a curve that starts and ends
		/// slowly.
		/// </summary>
		public static double InterpolateEaseInEaseOut(double from, double to, double fraction)
		{
			fraction = Math.Max(0, Math.Min(1, fraction));
			double eased = fraction * fraction * (3 - 2 * fraction);
			return from + (to - from) * eased;
		}

		/// <summary>
		/// count bytes that follow from seed: the same seed always gives the same bytes.
		/// </summary>
		public static byte[] GenerateRandomBytes(int seed, int count)
		{
			byte[] result = new byte[count];
			new Random(seed).NextBytes(result);
			return result;
		}

		#endregion

		#region Paths

		public static string ExecutableDirectory
		{
			get
			{
				Assembly assembly = Assembly.GetEntryAssembly() ?? typeof(Utilities).Assembly;
				return Path.GetDirectoryName(assembly.Location);
			}
		}

		public static void SetCurrentWorkingDirectoryToAssemblyEntryPoint()
		{
			Directory.SetCurrentDirectory(ExecutableDirectory);
		}

		public static string GetTempBasePath()
		{
			return Path.GetTempPath();
		}

		/// <summary>
		/// The folder of the product's files below basePath (created when missing).
		/// </summary>
		public static string GetProductFileStoragePathWithin(string basePath, string productName)
		{
			string path = Path.Combine(basePath, OBNOTIX_FOLDER, productName ?? "");
			FileUtils.EnsureDirectoryExists(path);
			return path;
		}

		/// <summary>
		/// This user's local application data folder for the company's products.
		/// </summary>
		public static string GetUserSpecificObnotixApplicationData()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), OBNOTIX_FOLDER);
		}

		/// <summary>
		/// Where earlier versions kept this user's data: the roaming application data folder.
		/// </summary>
		public static string GetUserSpecificObnotixApplicationData_Legacy()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), OBNOTIX_FOLDER);
		}

		public static string GetUserSpecificProductApplicationData(string productName)
		{
			return Path.Combine(GetUserSpecificObnotixApplicationData(), productName ?? "");
		}

		/// <summary>
		/// The product's data for all users of the machine; outside production, this user's own.
		/// </summary>
		public static string GetProductApplicationData(string productName, bool isProductionEnvironment)
		{
			if (!isProductionEnvironment)
			{
				return GetUserSpecificProductApplicationData(productName);
			}
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), OBNOTIX_FOLDER, productName ?? "");
		}

		public static string GetLocalUserDataPath()
		{
			string path = GetUserSpecificProductApplicationData(ProductDetails.ApplicationName);
			FileUtils.EnsureDirectoryExists(path);
			return path;
		}

		#endregion

		#region Settings kept per user

		private static string getGlobalConfigFile(string name)
		{
			return Path.Combine(GetUserSpecificObnotixApplicationData(), "Settings", ConvertToValidFileName(name) + ".xml");
		}

		/// <summary>
		/// The named table of settings saved for this user (empty when none was saved).
		/// </summary>
		public static Dictionary<string, string> GetGlobalConfigValue(string name)
		{
			lock (globalConfigLock)
			{
				string file = getGlobalConfigFile(name);
				if (!File.Exists(file))
				{
					return new Dictionary<string, string>();
				}
				return DataContractSerializeUtils<Dictionary<string, string>>.FromText(File.ReadAllText(file));
			}
		}

		public static void SetGlobalConfigValue(string name, Dictionary<string, string> values)
		{
			lock (globalConfigLock)
			{
				string file = getGlobalConfigFile(name);
				FileUtils.EnsureDirectoryExists(Path.GetDirectoryName(file));
				File.WriteAllText(file, DataContractSerializeUtils<Dictionary<string, string>>.ToText(values));
			}
		}

		#endregion

		#region Processes and the machine

		/// <summary>
		/// Runs the command and waits until it ends.
		/// </summary>
		public static void ExecuteShellCommand(string command, string arguments)
		{
			var startInfo = new ProcessStartInfo(command, arguments)
			{
				UseShellExecute = false,
				CreateNoWindow = true
			};
			using (Process process = Process.Start(startInfo))
			{
				process.WaitForExit();
			}
		}

		public static List<Process> GetProcessesByNameList(List<string> names)
		{
			return names.SelectMany(name => Process.GetProcessesByName(name)).ToList();
		}

		/// <summary>
		/// The installed service of that name, or null.
		/// </summary>
		public static ServiceController GetServiceController(string serviceName)
		{
			try
			{
				return ServiceController.GetServices().FirstOrDefault(service => service.ServiceName == serviceName);
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static OSType GetOSType()
		{
			OperatingSystem os = Environment.OSVersion;
			switch (os.Platform)
			{
				case PlatformID.Unix:
					return OSType.Unix;
				case PlatformID.MacOSX:
					return OSType.MacOSX;
				case PlatformID.Xbox:
					return OSType.Xbox;
				case PlatformID.WinCE:
					return OSType.WindowsCE;
				case PlatformID.Win32Windows:
					return os.Version.Minor == 0 ? OSType.Windows95 : os.Version.Minor == 10 ? OSType.Windows98 : OSType.WindowsME;
				case PlatformID.Win32NT:
					Version v = os.Version;
					if (v.Major < 5) return v.Major == 4 ? OSType.WindowsNT4_0 : OSType.WindowsNT3_51;
					if (v.Major == 5) return v.Minor == 0 ? OSType.Windows2000 : v.Minor == 1 ? OSType.WindowsXP : OSType.Windows2003;
					if (v.Major == 6 && v.Minor == 0) return OSType.WindowsVista;
					if (v.Major == 6 && v.Minor == 1) return OSType.Windows7;
					if (v.Major == 6 && v.Minor == 2) return OSType.Windows8;
					if (v.Major == 10) return v.Build >= 10586 ? OSType.Windows10_1511 : OSType.Windows10;
					return OSType.Windows8_1;
				default:
					return OSType.Other;
			}
		}

		/// <summary>
		/// A property of the first instance of a WMI class, converted to T.
		/// </summary>
		public static T GetSystemPropertyName<T>(string wmiClass, string propertyName)
		{
			using (var searcher = new ManagementObjectSearcher(string.Format("SELECT {0} FROM {1}", propertyName, wmiClass)))
			{
				foreach (ManagementBaseObject item in searcher.Get())
				{
					return (T)Convert.ChangeType(item[propertyName], typeof(T));
				}
			}
			return default(T);
		}

		public static string GetMachineDescription()
		{
			return string.Format("{0} ({1}, {2} processors)", Environment.MachineName, Environment.OSVersion, Environment.ProcessorCount);
		}

		#endregion

		#region Waiting and retrying

		/// <summary>
		/// Waits while whileTrue holds; throws timeoutException when that lasts longer than
		/// timeout.
		/// </summary>
		public static void Wait(TimeSpan timeout, Func<bool> whileTrue, Exception timeoutException)
		{
			Stopwatch stopwatch = Stopwatch.StartNew();
			while (whileTrue())
			{
				if (stopwatch.Elapsed > timeout)
				{
					throw timeoutException;
				}
				Thread.Sleep(50);
			}
		}

		/// <summary>
		/// Runs the action until it succeeds, every retryInterval; throws TimeoutException when it
		/// still fails after timeout.
		/// </summary>
		public static void TryToExecute(Action action, TimeSpan timeout, TimeSpan retryInterval)
		{
			Stopwatch stopwatch = Stopwatch.StartNew();
			while (true)
			{
				try
				{
					action();
					return;
				}
				catch (Exception e)
				{
					if (stopwatch.Elapsed > timeout)
					{
						throw new System.TimeoutException("The action did not succeed in time.", e);
					}
				}
				Thread.Sleep(retryInterval);
			}
		}

		/// <summary>
		/// Runs the action until it succeeds, logging each failure and retrying after a second.
		/// </summary>
		public static void EnsureActionSuccessful(Action action)
		{
			while (true)
			{
				try
				{
					action();
					return;
				}
				catch (Exception e)
				{
					DebugUtils.WriteException("Action failed, retrying", e);
				}
				Thread.Sleep(TimeSpan.FromSeconds(1));
			}
		}

		#endregion

		#region Network

		/// <summary>
		/// The sub-domain of a host name with at least three labels ("acme" of
		/// "acme.cloud.example.com"); null for other names and for addresses.
		/// </summary>
		public static string GetSubDomain(string address)
		{
			string[] labels = getDomainLabels(address);
			return labels == null ? null : labels[0];
		}

		/// <summary>
		/// The host name without its sub-domain ("cloud.example.com" of "acme.cloud.example.com");
		/// null where GetSubDomain is null.
		/// </summary>
		public static string GetBaseDomain(string address)
		{
			string[] labels = getDomainLabels(address);
			return labels == null ? null : string.Join(".", labels.Skip(1));
		}

		private static string[] getDomainLabels(string address)
		{
			if (string.IsNullOrEmpty(address))
			{
				return null;
			}
			string host = address.Contains("://") ? new Uri(address).Host : address.Split(':', '/')[0];
			IPAddress ip;
			if (IPAddress.TryParse(host, out ip))
			{
				return null;
			}
			string[] labels = host.Split('.');
			return labels.Length >= 3 ? labels : null;
		}

		/// <summary>
		/// Posts the values as a form and returns the response text.
		/// </summary>
		public static string SendHttpPost(string url, Dictionary<string, string> values)
		{
			using (var client = new WebClient())
			{
				var form = new NameValueCollection();
				foreach (var pair in values)
				{
					form[pair.Key] = pair.Value;
				}
				return Encoding.UTF8.GetString(client.UploadValues(url, "POST", form));
			}
		}

		public static void BlockingDownloadWithHttpGet(string url, R3.Avalanche.Types.TransferDetails transferDetails)
		{
			BlockingDownloadWithHttpGet(url, transferDetails, true);
		}

		/// <summary>
		/// Downloads the URL into a temporary file that becomes the transfer's data file, reporting
		/// progress, and stops when the transfer is cancelled. On success the transfer is told
		/// (completion handlers first); a failure throws, and is also told to the transfer when
		/// notifyFailure (false when another source is tried next).
		/// </summary>
		public static void BlockingDownloadWithHttpGet(string url, R3.Avalanche.Types.TransferDetails transferDetails, bool notifyFailure)
		{
			try
			{
				string tempFile = FileUtils.GetTempFileName();
				var request = (HttpWebRequest)WebRequest.Create(url);
				request.Method = "GET";
				using (var response = (HttpWebResponse)request.GetResponse())
				using (Stream input = response.GetResponseStream())
				using (Stream output = File.Create(tempFile))
				{
					if (response.ContentLength > 0)
					{
						transferDetails.TotalTransferSize = response.ContentLength;
					}
					bool cancel = false;
					long copied = 0;
					byte[] buffer = new byte[64 * 1024];
					int read;
					while (!cancel && (read = input.Read(buffer, 0, buffer.Length)) > 0)
					{
						output.Write(buffer, 0, read);
						copied += read;
						transferDetails.SizeTransferred = copied;
						cancel = transferDetails.IsCancelled;
					}
					if (cancel)
					{
						return;
					}
					transferDetails.TotalTransferSize = copied;
				}
				transferDetails.SetDataFile(tempFile);
				transferDetails.FireOnTransferCompletedBeforeCompletedEvent();
				transferDetails.NotifySucceeded();
			}
			catch (Exception e)
			{
				if (notifyFailure)
				{
					transferDetails.NotifyFailed(e.Message, R3.Avalanche.Types.TransferFailureType.General);
				}
				throw;
			}
		}

		#endregion
	}
}

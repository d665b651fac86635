// Stand-in for Squirrel.Windows 1.x (Squirrel.dll), which is not served. Written from the launcher's calls
// (LauncherApp.xaml.cs, AvalancheLauncherDLL/UpdateSystem.cs, SoftwareUpdateViewModel.cs): a releases feed
// (a RELEASES file of "SHA1 file size" lines beside the .nupkg packages) read from a folder or an address,
// packages copied into <root>/packages, applied by unzipping their lib folder into <root>/app-<version>.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Squirrel
{
    public static class SquirrelAwareApp
    {
        /// <summary>
        /// Runs the handler named by the first argument (--squirrel-install/-updated/-obsolete/-uninstall
        /// VERSION, --squirrel-firstrun) and leaves exiting to the caller.
        /// </summary>
        public static void HandleEvents(Action<Version> onInitialInstall = null, Action<Version> onAppUpdate = null,
            Action<Version> onAppObsoleted = null, Action<Version> onAppUninstall = null, Action onFirstRun = null,
            string[] arguments = null)
        {
            var args = arguments ?? Environment.GetCommandLineArgs().Skip(1).ToArray();
            if (args.Length == 0)
                return;
            if (args[0] == "--squirrel-firstrun")
            {
                onFirstRun?.Invoke();
                return;
            }
            if (args.Length < 2)
                return;
            var handlers = new Dictionary<string, Action<Version>>
            {
                { "--squirrel-install", onInitialInstall },
                { "--squirrel-updated", onAppUpdate },
                { "--squirrel-obsolete", onAppObsoleted },
                { "--squirrel-uninstall", onAppUninstall },
            };
            Action<Version> handler;
            // The handler runs and control comes back to the caller, unlike Squirrel.Windows,
            // which exits the process with Environment.Exit(0) after the install, updated,
            // obsolete or uninstall handler returns.
            if (handlers.TryGetValue(args[0], out handler) && handler != null)
                handler(Version.Parse(args[1]));
        }
    }

    public class ReleaseEntry
    {
        static readonly Regex _fileVersion = new Regex(@"-(\d+(\.\d+){1,3})(-full|-delta)?\.nupkg$", RegexOptions.IgnoreCase);

        public ReleaseEntry(string sha1, string filename, long filesize)
        {
            SHA1 = sha1;
            Filename = filename;
            Filesize = filesize;
            var match = _fileVersion.Match(filename);
            if (!match.Success)
                throw new FormatException("No version in release file name " + filename);
            Version = Version.Parse(match.Groups[1].Value);
            IsDelta = match.Groups[3].Value.Equals("-delta", StringComparison.OrdinalIgnoreCase);
        }

        public string SHA1 { get; private set; }
        public string Filename { get; private set; }
        public long Filesize { get; private set; }
        public Version Version { get; private set; }
        public bool IsDelta { get; private set; }

        /// <summary>The releaseNotes of the package's .nuspec; FileNotFoundException while the package is not there.</summary>
        public string GetReleaseNotes(string packageDirectory)
        {
            var path = Path.Combine(packageDirectory, Filename);
            if (!File.Exists(path))
                throw new FileNotFoundException("Release package not downloaded", path);
            using (var zip = ZipFile.OpenRead(path))
            {
                var nuspec = zip.Entries.FirstOrDefault(e => e.FullName.EndsWith(".nuspec", StringComparison.OrdinalIgnoreCase));
                if (nuspec == null)
                    return "";
                using (var stream = nuspec.Open())
                {
                    var notes = XDocument.Load(stream).Descendants().FirstOrDefault(e => e.Name.LocalName == "releaseNotes");
                    return notes == null ? "" : notes.Value;
                }
            }
        }

        public string EntryAsString
        {
            get { return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", SHA1, Filename, Filesize); }
        }

        public static List<ReleaseEntry> ParseReleaseFile(string text)
        {
            return (text ?? "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(parts => parts.Length == 3)
                .Select(parts => new ReleaseEntry(parts[0], Uri.UnescapeDataString(parts[1]), long.Parse(parts[2], CultureInfo.InvariantCulture)))
                .ToList();
        }
    }

    public class UpdateInfo
    {
        public UpdateInfo(ReleaseEntry currentlyInstalledVersion, IEnumerable<ReleaseEntry> releasesToApply)
        {
            CurrentlyInstalledVersion = currentlyInstalledVersion;
            ReleasesToApply = releasesToApply.OrderBy(r => r.Version).ToList();
            FutureReleaseEntry = ReleasesToApply.LastOrDefault() ?? currentlyInstalledVersion;
        }

        public ReleaseEntry CurrentlyInstalledVersion { get; private set; }
        public ReleaseEntry FutureReleaseEntry { get; private set; }
        public List<ReleaseEntry> ReleasesToApply { get; private set; }
    }

    public class UpdateManager : IDisposable
    {
        readonly string _urlOrPath;
        readonly string _applicationName;

        public UpdateManager(string urlOrPath, string applicationName = null, string rootDirectory = null)
        {
            _urlOrPath = urlOrPath;
            _applicationName = applicationName ?? Path.GetFileNameWithoutExtension(entryExecutable());
            RootAppDirectory = rootDirectory ?? Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), _applicationName);
        }

        public string RootAppDirectory { get; private set; }

        string packagesDirectory { get { return Path.Combine(RootAppDirectory, "packages"); } }

        static string entryExecutable()
        {
            return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location;
        }

        /// <summary>The version in the name of the app-VERSION folder the executable runs from; null outside one.</summary>
        public Version CurrentlyInstalledVersion(string executable = null)
        {
            var folder = Path.GetFileName(Path.GetDirectoryName(executable ?? entryExecutable()));
            Version version;
            return folder != null && folder.StartsWith("app-") && Version.TryParse(folder.Substring(4), out version) ? version : null;
        }

        bool isWebAddress { get { return Regex.IsMatch(_urlOrPath, "^https?://", RegexOptions.IgnoreCase); } }

        string feedLocation(string file)
        {
            return isWebAddress ? _urlOrPath.TrimEnd('/') + "/" + Uri.EscapeDataString(file) : Path.Combine(new Uri(_urlOrPath).LocalPath, file);
        }

        public Task<UpdateInfo> CheckForUpdate(bool ignoreDeltaUpdates = false, Action<int> progress = null)
        {
            return Task.Run(() =>
            {
                string feed;
                if (isWebAddress)
                    using (var client = new WebClient())
                        feed = client.DownloadString(feedLocation("RELEASES"));
                else
                    feed = File.ReadAllText(feedLocation("RELEASES"));
                var current = CurrentlyInstalledVersion();
                // Delta packages are always dropped and ignoreDeltaUpdates is ignored, unlike
                // Squirrel.Windows, which can build the update from delta packages when that
                // argument is false; progress is also reported only once, at 100.
                var releases = ReleaseEntry.ParseReleaseFile(feed).Where(r => !r.IsDelta).ToList();
                var installed = releases.FirstOrDefault(r => r.Version == current);
                progress?.Invoke(100);
                return new UpdateInfo(installed, releases.Where(r => current == null || r.Version > current));
            });
        }

        public Task DownloadReleases(IEnumerable<ReleaseEntry> releasesToDownload, Action<int> progress = null)
        {
            return Task.Run(() =>
            {
                Directory.CreateDirectory(packagesDirectory);
                var releases = releasesToDownload.ToList();
                for (int i = 0; i < releases.Count; i++)
                {
                    var target = Path.Combine(packagesDirectory, releases[i].Filename);
                    if (isWebAddress)
                        using (var client = new WebClient())
                            client.DownloadFile(feedLocation(releases[i].Filename), target);
                    else
                        File.Copy(feedLocation(releases[i].Filename), target, true);
                    checkSha1(target, releases[i]);
                    progress?.Invoke((i + 1) * 100 / releases.Count);
                }
            });
        }

        static void checkSha1(string file, ReleaseEntry release)
        {
            using (var sha1 = SHA1.Create())
            using (var stream = File.OpenRead(file))
            {
                var hash = BitConverter.ToString(sha1.ComputeHash(stream)).Replace("-", "");
                if (!hash.Equals(release.SHA1, StringComparison.OrdinalIgnoreCase))
                {
                    stream.Dispose();
                    File.Delete(file);
                    throw new InvalidDataException("Checksum of " + release.Filename + " does not match the feed");
                }
            }
        }

        /// <summary>Unzips the newest release's lib files into app-VERSION and records it in packages/RELEASES.</summary>
        public Task<string> ApplyReleases(UpdateInfo updateInfo, Action<int> progress = null)
        {
            // Only the newest release's lib files are unpacked. Squirrel.Windows also runs the new
            // version's Squirrel-aware executables with --squirrel-install or --squirrel-updated,
            // creates shortcuts and removes older app folders, and none of that happens here.
            return Task.Run(() =>
            {
                var release = updateInfo.FutureReleaseEntry;
                var target = Path.Combine(RootAppDirectory, "app-" + release.Version);
                using (var zip = ZipFile.OpenRead(Path.Combine(packagesDirectory, release.Filename)))
                {
                    foreach (var entry in zip.Entries.Where(e => e.FullName.StartsWith("lib/") && e.Name.Length > 0))
                    {
                        var relative = string.Join(Path.DirectorySeparatorChar.ToString(), entry.FullName.Split('/').Skip(2));
                        var path = Path.Combine(target, relative);
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        entry.ExtractToFile(path, true);
                    }
                }
                // packages/RELEASES is overwritten with this single entry, whereas
                // Squirrel.Windows rebuilds it from every package in the packages folder.
                File.WriteAllText(Path.Combine(packagesDirectory, "RELEASES"), release.EntryAsString + Environment.NewLine);
                progress?.Invoke(100);
                return target;
            });
        }

        /// <summary>Starts this executable from the newest app-VERSION folder beside the current one, then exits.</summary>
        public static void RestartApp(string exeToStart = null, string arguments = null)
        {
            // The newest executable is started directly, unlike Squirrel.Windows, which starts
            // Update.exe in the root folder with --processStartAndWait and lets it choose the
            // version.
            var executable = entryExecutable();
            var root = Path.GetDirectoryName(Path.GetDirectoryName(executable));
            var newest = Directory.GetDirectories(root, "app-*")
                .Select(dir => new { dir, version = Version.TryParse(Path.GetFileName(dir).Substring(4), out var v) ? v : null })
                .Where(d => d.version != null)
                .OrderByDescending(d => d.version)
                .First();
            Process.Start(Path.Combine(newest.dir, exeToStart ?? Path.GetFileName(executable)), arguments ?? "");
            Environment.Exit(0);
        }

        IEnumerable<string> shortcutPaths()
        {
            var name = _applicationName + ".lnk";
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), name);
            yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), name);
        }

        /// <summary>Desktop and Start menu shortcuts through the Windows Script Host; nothing where it is absent.</summary>
        public void CreateShortcutForThisExe()
        {
            // Shortcuts point straight at this executable inside its app-VERSION folder, unlike
            // Squirrel.Windows, whose shortcuts start Update.exe with --processStart so that they
            // keep working after an update.
            var shellType = Type.GetTypeFromProgID("WScript.Shell");
            if (shellType == null)
                return;
            dynamic shell = Activator.CreateInstance(shellType);
            foreach (var path in shortcutPaths())
            {
                dynamic shortcut = shell.CreateShortcut(path);
                shortcut.TargetPath = entryExecutable();
                shortcut.WorkingDirectory = Path.GetDirectoryName(entryExecutable());
                shortcut.Save();
            }
        }

        public void RemoveShortcutForThisExe()
        {
            foreach (var path in shortcutPaths().Where(File.Exists))
                File.Delete(path);
        }

        public void Dispose()
        {
        }
    }
}

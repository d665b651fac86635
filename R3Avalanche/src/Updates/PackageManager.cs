/*
 * Keeps the list of update packages that an update server offers, works out each package's state
 * from the installed features and the downloaded files, downloads packages, and starts their
 * installation. RefreshUpdatesFromServer posts the installed feature IDs and the maintenance date
 * to the server, parses the XML reply, writes it to a serialized cache file, and swaps in a
 * rebuilt package dictionary, which the constructor first fills from that cache. DownloadPackage
 * returns a transfer whose work asks the server for a link and downloads to a temp file. On
 * completion the file's size and contents are checked before it is moved to "<id>.avupdate". Every
 * state change raises OnPackageListChanged on the thread pool. Installing raises OnShuttingDown,
 * runs the package and kills the current process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using R3.Avalanche.Utils;
using R3.UpdateSystem;
using R3.Avalanche.Types;

namespace R3.Avalanche.Updates
{
    public class PackageManager : IPackageManager, IDisposable
    {
        /// <summary>
        /// Name of the serialized package list kept under packageDownloadPath; the constructor
        /// reads it so the last server list can be shown before any refresh.
        /// </summary>
        private const string LOCAL_PACKAGES_CACHE_FILE = "PackageList.cache";

        /// <summary>
        /// Guards featureProviders, the availablePackages reference and the State of its entries;
        /// events are always raised after the lock is released.
        /// </summary>
        private readonly object syncLock = new object();
        /// <summary>
        /// Sources of installed features; their combined list decides which packages are shown and
        /// which count as Installed.
        /// </summary>
        private readonly List<ISystemFeatureProvider> featureProviders = new List<ISystemFeatureProvider>();

        private string packageDownloadPath;
        private DateTime maintenanceUntil;
        private Dictionary<string, string> additionalInfo;
        private string serverUpdateAddress;

        /// <summary>
        /// Keyed by PackageID. A refresh replaces the whole dictionary rather than editing it, so
        /// code holding the old reference keeps a consistent snapshot.
        /// </summary>
        private Dictionary<string, MonitoredPackageDetails> availablePackages = new Dictionary<string, MonitoredPackageDetails>();

        public PackageManager()
        {
            // Must run before the cache is read, because the cache path is built from
            // packageDownloadPath. With maintenanceUntil set to now, any package released later is
            // refused until a later date is supplied.
            SetRequiredInfo(Path.GetTempPath(), DateTime.Now, new Dictionary<string, string>(), ReleaseConstants.UPDATE_SERVER_URI);
            // No feature providers are registered yet, so every cached package comes out as
            // Downloaded or New, never Installed, until the next refresh.
            refreshListFromSharedInfo(cachedPackageSharedInfo);
        }

        public void Dispose()
        {

        }

        /// <summary>
        /// Replaces all four settings and nothing else; the cache is not reloaded and states are
        /// not recomputed until RefreshUpdatesFromServer runs.
        /// </summary>
        public void SetRequiredInfo(string packageDownloadPath, DateTime maintenanceUntil, Dictionary<string,string> additionalInfo, string serverUpdateAddress)
        {
            this.packageDownloadPath = packageDownloadPath;
            this.maintenanceUntil = maintenanceUntil;
            this.additionalInfo = additionalInfo;
            this.serverUpdateAddress = serverUpdateAddress;
        }

        public string PackageDownloadPath
        {
            get { return packageDownloadPath; }
        }

        public Dictionary<string, string> AdditionalInfo
        {
            get { return additionalInfo; }
        }

        public string ServerUpdateAddress
        {
            get { return serverUpdateAddress; }
        }
        public DateTime MaintenanceUntil
        {
            get { return maintenanceUntil; }
        }

        /// <summary>
        /// Registering a provider does not recompute package states; installed features are only
        /// consulted again on the next refresh.
        /// </summary>
        public void RegisterFeatureProvider(ISystemFeatureProvider featureProvider)
        {
            lock (syncLock)
            {
                if (featureProvider == null)
                    throw new ArgumentException("Feature provider can't be null.");

                featureProviders.Add(featureProvider);
            }
        }

        public void InstallLocalPackage(string localPackageFile)
        {
            installLocalPackage(localPackageFile);
        }

        public List<MonitoredPackageDetails> AvailablePackages
        {
            // Hands out a new list so callers can't change the dictionary, but the entries are
            // shared, so later State changes show through it.
            get { return new List<MonitoredPackageDetails>(availablePackages.Values); }
        }

        /// <summary>
        /// Only the presence of the downloaded file is checked, not the entry's State, so a file
        /// left from an earlier run is enough to install.
        /// </summary>
        public void InstallPackage(string packageID)
        {
            if (!availablePackages.ContainsKey(packageID))
                throw new ArgumentException("You can't install update which is not registered.");

            var local_package_file = getDownloadedPackageForPackageID(packageID);

            if (!File.Exists(local_package_file))
                throw new ArgumentException("The update hasn't been downloaded. Please download it first.");

            installLocalPackage(local_package_file);
        }

        /// <summary>
        /// The server list is fetched first, so a server failure throws before the cache or the
        /// current list are touched. Errors while writing the cache are swallowed.
        /// </summary>
        public void RefreshUpdatesFromServer()
        {
            var result = retrievePackageListFromServer();
            cachedPackageSharedInfo = result;
            refreshListFromSharedInfo(result);
        }

        /// <summary>
        /// States are computed outside the lock because they touch the file system and
        /// installedFeatures takes the lock itself; only the reference swap is locked. A repeated
        /// PackageID keeps the last entry, and the event fires even when nothing changed.
        /// </summary>
        private void refreshListFromSharedInfo(List<UpdatePackageSharedInfo> result)
        {
            var new_available_packages = new Dictionary<string, MonitoredPackageDetails>();

            foreach (var item in result)
            {
                var state = getPackageState(item);
                var monitored_package = new MonitoredPackageDetails(item, state);
                new_available_packages[item.PackageID] = monitored_package;
            }

            lock (syncLock)
            {
                availablePackages = new_available_packages;
            }

            fireOnPackageListChanged();
        }

        /// <summary>
        /// A missing file, or any read or deserialization error, yields an empty list, so a damaged
        /// cache just starts empty. The setter stores null as an empty list and swallows write
        /// errors.
        /// </summary>
        private List<UpdatePackageSharedInfo> cachedPackageSharedInfo
        {
            get
            {
                var cache_file = Path.Combine(packageDownloadPath, LOCAL_PACKAGES_CACHE_FILE);
                if (!File.Exists(cache_file))
                {
                    return new List<UpdatePackageSharedInfo>();
                }

                try
                {
                    return (List<UpdatePackageSharedInfo>)SerializeUtils.FromByteArray(File.ReadAllBytes(cache_file));
                }
                catch (Exception)
                {
                }

                return new List<UpdatePackageSharedInfo>();
            }
            set
            {
                try
                {
                    var package_list = value ?? new List<UpdatePackageSharedInfo>();
                    File.WriteAllBytes(Path.Combine(packageDownloadPath, LOCAL_PACKAGES_CACHE_FILE),
                                       SerializeUtils.ToByteArray(package_list));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Builds a new list on each read, under the lock so no provider is added mid-iteration. It
        /// is read once per package during parsing and state checks, so providers are queried
        /// repeatedly.
        /// </summary>
        private List<SystemFeature> installedFeatures
        {
            get
            {
                lock (syncLock)
                {
                    var result = new List<SystemFeature>();
                    featureProviders.Foreach(provider => result.AddRange(provider.InstalledFeatures));
                    return result;
                }
            }
        }

        /// <summary>
        /// The release date must not be later than maintenanceUntil: a package released exactly at
        /// that instant passes, while one released a second later is refused. No network work
        /// happens here; the download runs when the transfer invokes the delegate.
        /// </summary>
        public TransferDetails DownloadPackage(string packageID)
        {
            if (!availablePackages.ContainsKey(packageID))
                throw new ArgumentException("You are trying to download package that doesn't exists.");

            if (availablePackages[packageID].Info.FormattedReleaseDate > maintenanceUntil)
                throw new ArgumentException("Please re-new your license to extend your maintenance period in order to download new product updates. Please contact Obnotix for more information.");

            return TransferDetails.CreateDownloadTransfer("", details => blockingDownloadUpdateID(packageID, details));
        }

        private string getDownloadedPackageForPackageID(string packageID)
        {
            // For packageID "abc" and download path D this gives D/abc.avupdate; the ID goes into
            // the file name unchanged.
            return Path.Combine(packageDownloadPath, string.Format("{0}{1}", packageID, ".avupdate"));
        }

        private PackageState getPackageState(UpdatePackageSharedInfo packageSharedInfo)
        {
            //First set it as new, if it is already installed or downloaded then the status will be updated below.
            var package_status = PackageState.New;
            // Installed needs both a matching FeatureID and an exactly equal release date. An
            // installed feature with any other date falls through to the file check, so that
            // package shows as Downloaded or New.
            var status_assigned = false;
            var dict = installedFeatures.ConvertToDictionary(feature => feature.FeatureID, feature => feature);
            if (dict.ContainsKey(packageSharedInfo.FeatureID))
            {
                var installed_feature = dict[packageSharedInfo.FeatureID];

                if (packageSharedInfo.FormattedReleaseDate == installed_feature.ReleaseDate)
                {
                    package_status = PackageState.Installed;
                    status_assigned = true;
                }
            }


            if (!status_assigned)
            {
                if (File.Exists(getDownloadedPackageForPackageID(packageSharedInfo.PackageID)))
                {
                    package_status = PackageState.Downloaded;
                    status_assigned = true;
                }
                else
                {
                    package_status = PackageState.New;
                }
            }

            return package_status;
        }

        /// <summary>
        /// Runs inside the transfer. The state becomes Downloading before the server round trip, so
        /// listeners see it at once.
        /// </summary>
        private void blockingDownloadUpdateID(string packageID, TransferDetails transferDetails)
        {
            updatePackageToStatus(packageID, PackageState.Downloading);

            var post_values = new Dictionary<string, string>();
            post_values["MethodName"] = "GetDownloadLink_v2";
            post_values["packageID"] = packageID;            
            var packages_result = Utilities.SendHttpPost(serverUpdateAddress, post_values);
            var download_link = parseDownloadLinkResult(packages_result);

            // The completion handler only receives the TransferDetails, so the package ID travels
            // in Tag. The handler is attached before the download starts so its completion can't
            // be missed.
            transferDetails.Tag = packageID;
            transferDetails.OnAboutToNotifySuccessfulCompletion += transferDetails_OnAboutToNotifySuccessfulCompletion;
            Utilities.BlockingDownloadWithHttpGet(download_link, transferDetails);
        }

        /// <summary>
        /// Runs just before success is reported, so the file is verified and moved, and the state
        /// set, before listeners learn the transfer finished.
        /// </summary>
        private void transferDetails_OnAboutToNotifySuccessfulCompletion(TransferDetails transferDetails)
        {
            moveFromTempDirectoryToPackageDirectory((string)transferDetails.Tag, transferDetails);
        }

        /// <summary>
        /// Returns the GetDownloadLinkResult text of the first GetDownloadLinkResponse element, or
        /// null when there is none. A null XmlResolver keeps the parser from fetching external
        /// resources named in the reply.
        /// </summary>
        private string parseDownloadLinkResult(string getDownloadLinkResponse)
        {
            var document = new System.Xml.XmlDocument();
            document.XmlResolver = null;
            document.LoadXml(getDownloadLinkResponse);

            foreach (System.Xml.XmlNode node in document.GetElementsByTagName("GetDownloadLinkResponse"))
            {
                return node["GetDownloadLinkResult"].InnerText;
            }

            return null;
        }

        /// <summary>
        /// A cancelled or failed transfer, or a missing temp file, puts the package back to New so
        /// it can be downloaded again. A failed verification sets DownloadFailed instead.
        /// </summary>
        private void moveFromTempDirectoryToPackageDirectory(string packageID, TransferDetails transfer_details)
        {
            if (transfer_details.IsCancelled || transfer_details.IsFailed)
            {
                Devel.DebuggerBreak();
                updatePackageToStatus(packageID, PackageState.New);
                return;
            }

            var temp_file = transfer_details.DataFile;
            if (!File.Exists(temp_file))
            {
                Devel.DebuggerBreak();
                updatePackageToStatus(packageID, PackageState.New);
                return;
            }

            string errorMessage;
            if (!verifyPackage(packageID, temp_file, out errorMessage))
            {
                updatePackageToStatus(packageID, PackageState.DownloadFailed);
                return;
            }

            var package_destination_path = getDownloadedPackageForPackageID(packageID);
            // Any earlier copy is removed first, because File.Move throws when the destination
            // already exists.
            ensureFileDeleted(package_destination_path);

            File.Move(temp_file, package_destination_path);
            Utilities.Wait(TimeSpan.FromSeconds(10), () => !File.Exists(package_destination_path),
                           new TimeoutException("Error moving downloaded update to the correct location."));
            updatePackageToStatus(packageID, PackageState.Downloaded);
        }

        private void ensureFileDeleted(string destination)
        {
            FileUtils.FileDelete(destination);
        }

        /// <summary>
        /// Fires only when the package is still listed and its state really changes, so repeated
        /// calls with the same state are silent. IDs dropped by a refresh during a download are
        /// ignored.
        /// </summary>
        private void updatePackageToStatus(string packageID, PackageState new_state)
        {
            var should_fire_event = false;

            lock (syncLock)
            {
                if (availablePackages.ContainsKey(packageID))
                {
                    var item = availablePackages[packageID];
                    if (item.State != new_state)
                    {
                        item.State = new_state;
                        should_fire_event = true;
                    }
                }
            }

            if (should_fire_event)
                fireOnPackageListChanged();
        }

        /// <summary>
        /// The byte length must equal PackageSizeInBytes from the server list, which is read under
        /// the lock because a refresh may swap the dictionary. After that the file must parse as an
        /// update package, and any exception's message becomes errorMessage.
        /// </summary>
        private bool verifyPackage(string packageID, string packageFile, out string errorMessage)
        {
            lock (syncLock)
            {
                if (!availablePackages.ContainsKey(packageID))
                {
                    errorMessage = string.Format("Package ID {0} downloaded couldn't be verified.", packageID);
                    return false;
                }

                var package_details = availablePackages[packageID];

                var package_size = new FileInfo(packageFile).Length;
                if (package_size != package_details.Info.PackageSizeInBytes)
                {
                    errorMessage = string.Format("Package ID {0} downloaded is corrupted", packageID);
                    return false;
                }
            }

            try
            {
                UpdatePackager.ExtractUpdatePackageDetails(packageFile);
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                return false;
            }

            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Sends the product name, current version, maintenance date, joined installed feature IDs
        /// and additional info. A null or empty reply throws ArgumentException, which aborts the
        /// refresh.
        /// </summary>
        private List<UpdatePackageSharedInfo> retrievePackageListFromServer()
        {
            var post_values = new Dictionary<string, string>();
            post_values["MethodName"] = "GetUpdatesAvailable";
            post_values["productID"] = ProductDetails.ApplicationName;
            post_values["productVersion"] = VersionUtils.GetCurrentVersion().ToString();
            post_values["maintenanceUntil"] = UpdatePackager.ConvertDateToString(maintenanceUntil);

            var feature_list = installedFeatures.ConvertAll(feature => feature.FeatureID);
            post_values["featureIDs"] = UpdatePackager.JoinIDs(feature_list);
            post_values["additionalInfo"] = UpdatePackager.ConvertAdditionalInfoToStringData(additionalInfo);

            var packages_result = Utilities.SendHttpPost(serverUpdateAddress, post_values);
            if (string.IsNullOrEmpty(packages_result))
            {
                throw new ArgumentException("Update server is down.");
            }

            return parsePostResultToPackageList(packages_result);
        }

        /// <summary>
        /// Reads every element named after UpdatePackageSharedInfo. Each listed child must exist
        /// and PackageSizeInBytes must parse as Int64, otherwise an exception escapes and the whole
        /// refresh is abandoned.
        /// </summary>
        private List<UpdatePackageSharedInfo> parsePostResultToPackageList(string post_result)
        {
            var document = new System.Xml.XmlDocument();
            document.XmlResolver = null;
            document.LoadXml(post_result);

            var result = new List<UpdatePackageSharedInfo>();

            foreach (System.Xml.XmlNode node in document.GetElementsByTagName(typeof(UpdatePackageSharedInfo).Name))
            {
                var package_id = node["PackageID"].InnerText;
                var package_type_name = node["PackageType"].InnerText;
                var package_name = node["PackageName"].InnerText;
                var product_ids_string = node["ProductIDs"].InnerText;
                var package_version_string = node["PackageVersion"].InnerText;
                var description = node["Description"].InnerText;
                var package_release_date_string = node["ReleaseDate"].InnerText;
                var feature_id = node["FeatureID"].InnerText;
                var package_size_in_bytes = Int64.Parse(node["PackageSizeInBytes"].InnerText);

                var package_info = new UpdatePackageSharedInfo(package_id, package_type_name, package_name,
                                                               package_version_string, product_ids_string,
                                                               description, package_release_date_string, feature_id,
                                                               package_size_in_bytes);

                if (needToShowPackage(package_info))
                    result.Add(package_info);
            }

            return result;
        }

        private bool needToShowPackage(UpdatePackageSharedInfo packageInfo)
        {
            var matching_features = installedFeatures.Filter(feature => feature.FeatureID == packageInfo.FeatureID);

            if (matching_features.Count > 0)
            {
                if (packageInfo.FeatureID == "Core")
                {
                    var current_version = VersionUtils.GetCurrentVersion();
                    current_version = new Version(current_version.Major, current_version.Minor, current_version.Build, 0);
                    
                    var core_package_version = new Version(packageInfo.FormattedVersion.Major, packageInfo.FormattedVersion.Minor, packageInfo.FormattedVersion.Build, 0);
                    if (VersionUtils.CompareVersion(current_version, core_package_version) >= 0)
                        return false;
                }
            }

            return true;
        }

        private string sanitizePath(string path)
        {
            return path.TrimEnd('/', '\\');
        }

        #region Events
        /// <summary>
        /// Raised synchronously just before the package runs so subscribers can shut down; any
        /// exception from a handler stops the install with an ArgumentException.
        /// </summary>
        public event Action OnShuttingDown;

        public event PackageListChangedEventHandler OnPackageListChanged;

        /// <summary>
        /// Handlers run on a thread pool thread, not the caller's, so subscribers that touch UI
        /// must marshal back themselves. The null check is made on that thread when it runs.
        /// </summary>
        private void fireOnPackageListChanged()
        {
            ThreadPoolInvoker.Queue(() =>
                {
                    if (OnPackageListChanged != null)
                        OnPackageListChanged();
                });
        }
        #endregion

        #region Update process

        /// <summary>
        /// The steps run in order: read the package details, check the release date against
        /// maintenance, check authorization, then ask the user. Only after consent are shutdown
        /// handlers notified, the package started and this process killed, so on success the method
        /// never returns. Declining is reported as an ArgumentException.
        /// </summary>
        private void installLocalPackage(string localPackageFile)
        {
            var package_details = UpdatePackager.ExtractUpdatePackageDetails(localPackageFile);

            if (package_details.ReleaseDate > maintenanceUntil)
                throw new ArgumentException("Please re-new your license to extend your maintenance period in order to download new product updates. Please contact Obnotix for more information.");

            if (!canInstallPackage(package_details))
                throw new ArgumentException("Your copy of Avalanche is not authorized to install this package.");

            if (Utilities.ConfirmYesNoTopMost("This update requires Avalanche to be shutdown. Are you sure you want to proceed?", "Update confirmation"))
            {
                try
                {
                    if (OnShuttingDown != null)
                        OnShuttingDown();
                }
                catch (Exception)
                {
                    throw new ArgumentException("Installation failed because Avalanche is facing internal error. Please contact Obnotix for more information.");
                }

                UpdatePackager.ExecuteUpdatePackage(localPackageFile);
                // Killing the process stops it at once, so no later cleanup in this process runs
                // after the shutdown handlers.
                Process.GetCurrentProcess().Kill();
            }
            else
            {
                throw new ArgumentException("Installation has been canceled.");
            }
        }

        private bool canInstallPackage(UpdatePackageDetails packageDetails)
        {
            return true;
        }
        #endregion

        /// <summary>
        /// We are currently assuming that Plugins are the only ones registering to this system. If this changes (because another system need to register to the server) 
        /// we need to change this methdo so it clears only those who are responsible to sort out that system.
        /// </summary>
        public void ClearPluginGroupProvider(Type type)
        {
            // Walks backwards so RemoveAt never shifts entries that are still to be checked.
            // IsInstanceOfType also matches subclasses and implementers of the given type.
            for (var i = featureProviders.Count - 1; i >= 0; i--)
            {
                if (type.IsInstanceOfType(featureProviders[i]))
                {
                    featureProviders.RemoveAt(i);    
                }
                
            }
            
        }
    }

    /// <summary>
    /// Features compare by value on FeatureID and ReleaseDate; GetHashCode mixes the same two
    /// fields, so equal features hash alike.
    /// </summary>
    [Serializable]
    public class SystemFeature
    {
        public readonly string FeatureID;
        public readonly DateTime ReleaseDate;

        public SystemFeature(string featureID, DateTime releaseDate)
        {
            FeatureID = featureID;
            ReleaseDate = releaseDate;
        }

        public bool Equals(SystemFeature obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return Equals(obj.FeatureID, FeatureID) && obj.ReleaseDate.Equals(ReleaseDate);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check means a subclass instance never equals a base instance, so
            // Equals stays symmetric.
            if (obj.GetType() != typeof(SystemFeature)) return false;
            return Equals((SystemFeature)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((FeatureID != null ? FeatureID.GetHashCode() : 0) * 397) ^ ReleaseDate.GetHashCode();
            }
        }
    }


    /// <summary>
    /// Pairs a package's server info with its local state; updatePackageToStatus changes State in
    /// place under the manager's lock.
    /// </summary>
    [Serializable]
    public class MonitoredPackageDetails
    {
        public UpdatePackageSharedInfo Info;
        public PackageState State;
        public string FailureMessage;

        public MonitoredPackageDetails(UpdatePackageSharedInfo info, PackageState state)
        {
            Info = info;
            State = state;
        }

        public override string ToString()
        {
            // The size is shown in units of 1024×1024 bytes: 5,242,880 bytes gives 5.00MB.
            return string.Format("Update ID = {0} - Release Date = {1} - DownloadSize = {2:0.00}MB - Download State = {3} - Description = {4}", this.Info.PackageID, this.Info.ReleaseDate, this.Info.PackageSizeInBytes / (1024f * 1024f), this.State, this.Info.Description);
        }
    }
}

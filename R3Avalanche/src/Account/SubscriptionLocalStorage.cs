/*
 * Keeps the subscription cache state in one object: the last authentication, the last account
 * details and four offline-access counters. The object is loaded from an encrypted file in the
 * constructor and written back whole after every property set. All reads and writes take one lock,
 * so a setter's change and its save happen together. Errors while reading or writing the file are
 * logged and swallowed. A missing or unreadable file yields a fresh object with null details and
 * zero counters.
 */
using System;
using System.IO;
using Obnotix.Account;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Account
{
    /// <summary>
    /// The whole object is turned into bytes by SerializeUtils before it is encrypted, and rebuilt
    /// from decrypted bytes on load.
    /// </summary>
    [Serializable]
    public class SubscriptionLocalStorageInfo
    {
        public AuthenticationDetails LastKnownAuthentication { get; set; }
        public SubscriptionAccountDetails LastKnownAccountDetails { get; set; }
        public int OfflineAccessWithoutSignIn { get; set; }
        public int OfflineAccessWithinPaidPeriod { get; set; }
        public int OfflineAccessWithinGracePeriod { get; set; }
        public int OfflineAccessAfterGracePeriod { get; set; }
    }

    public class SubscriptionLocalStorage : ISubscriptionLocalStorage
    {
        private string _subscriptionCacheFile;
        private SubscriptionLocalStorageInfo _managementInfo;
        private readonly object _syncLock = new object();

        private static readonly byte[] PRIVACY_KEY = new byte[16];
        /// <summary>
        /// The same helper and key are used for Decrypt on load and Encrypt on save.
        /// </summary>
        AesHelper _privacyHelper = new AesHelper(PRIVACY_KEY);

        public SubscriptionLocalStorage(string subscriptionCacheFolder)
        {
            _subscriptionCacheFile = Path.Combine(subscriptionCacheFolder, "subcache.dat");
            _managementInfo = loadOrCreateLocalStorage();
        }

        public AuthenticationDetails LastKnownAuthentication
        {
            get { lock (_syncLock) { return _managementInfo.LastKnownAuthentication; } }
            // Every setter saves the whole object, so setting several values costs one file write
            // each.
            set { lock (_syncLock) { _managementInfo.LastKnownAuthentication = value; saveManagementInfo(); } }
        }

        public SubscriptionAccountDetails LastKnownAccountDetails
        {
            get { lock (_syncLock) { return _managementInfo.LastKnownAccountDetails; } }
            set { lock (_syncLock) { _managementInfo.LastKnownAccountDetails = value; saveManagementInfo(); } }
        }

        public int OfflineAccessWithoutSignIn
        {
            get { lock (_syncLock) { return _managementInfo.OfflineAccessWithoutSignIn; } }
            set { lock (_syncLock) { _managementInfo.OfflineAccessWithoutSignIn = value; saveManagementInfo(); } }
        }

        public int OfflineAccessWithinPaidPeriod
        {
            get { lock (_syncLock) { return _managementInfo.OfflineAccessWithinPaidPeriod; } }
            set { lock (_syncLock) { _managementInfo.OfflineAccessWithinPaidPeriod = value; saveManagementInfo(); } }
        }

        public int OfflineAccessWithinGracePeriod
        {
            get { lock (_syncLock) { return _managementInfo.OfflineAccessWithinGracePeriod; } }
            set { lock (_syncLock) { _managementInfo.OfflineAccessWithinGracePeriod = value; saveManagementInfo(); } }
        }

        public int OfflineAccessAfterGracePeriod
        {
            get { lock (_syncLock) { return _managementInfo.OfflineAccessAfterGracePeriod; } }
            set { lock (_syncLock) { _managementInfo.OfflineAccessAfterGracePeriod = value; saveManagementInfo(); } }
        }

        private SubscriptionLocalStorageInfo loadOrCreateLocalStorage()
        {
            // The result starts as a fresh object so that the catch path returns defaults. A
            // failure in reading, decrypting or deserializing lands in the catch.
            var result = new SubscriptionLocalStorageInfo();
            try
            {
                var encrypted = File.ReadAllBytes(_subscriptionCacheFile);
                var data = _privacyHelper.Decrypt(encrypted);
                result = Utils.SerializeUtils<SubscriptionLocalStorageInfo>.FromByteArray(data);
                return result;
            }
            catch (Exception ex)
            {
                Devel.LogWarning(ex, "An error was encountered loading management information. Using fallback values.");
            }
            return result;
        }

        private void saveManagementInfo()
        {
            try
            {
                // The in-memory values are already changed before this runs. A failed save
                // therefore leaves them different from the file until a later save succeeds.
                var data = Utils.SerializeUtils<SubscriptionLocalStorageInfo>.ToByteArray(_managementInfo);
                var encrypted = _privacyHelper.Encrypt(data);
                FileUtils.EnsureDirectoryExists(Path.GetDirectoryName(_subscriptionCacheFile));
                File.WriteAllBytes(_subscriptionCacheFile, encrypted);
            }
            catch (Exception ex)
            {
                Devel.LogWarning(ex, "An error was encountered saving management information. Fallback values will be used on next load.");
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using R3.Avalanche.Types;

namespace R3.Avalanche.Licensing
{
    /// <summary>
    /// The entries of a loaded licence, keyed by LicenceKey names, with the hardware id and the
    /// expiry date the licence was issued for. A new instance holds no entries, so grants nothing.
    /// </summary>
    [Serializable]
    public class LicenseInfo
    {
        public LicenseInfo()
        {
            LicenseDictionary = new Dictionary<string, string>();
        }

        public Dictionary<string, string> LicenseDictionary { get; set; }

        /// <summary>
        /// The id of the machine as the protection system reports it.
        /// </summary>
        public string MachineHardwareId { get; set; }

        /// <summary>
        /// Null when the licence does not expire.
        /// </summary>
        public DateTime? ExpirationDate { get; set; }

        /// <summary>
        /// The file the licence was read from; null when it came from elsewhere.
        /// </summary>
        public string LoadedFromFile { get; set; }

        public bool HasLicenseEntries
        {
            get { return LicenseDictionary != null && LicenseDictionary.Count > 0; }
        }

        public bool IsLicenseExpired
        {
            get { return ExpirationDate.HasValue && ExpirationDate.Value < DateTime.Now; }
        }

        public bool ContainsLicenseEntry(LicenceKey key)
        {
            return LicenseDictionary != null && LicenseDictionary.ContainsKey(key.ToString());
        }

        /// <summary>
        /// Null when the entry is missing.
        /// </summary>
        public string GetLicenseEntry(LicenceKey key)
        {
            string value;
            return LicenseDictionary != null && LicenseDictionary.TryGetValue(key.ToString(), out value) ? value : null;
        }

        public void SetLicenseEntry(LicenceKey key, string value)
        {
            if (LicenseDictionary == null) LicenseDictionary = new Dictionary<string, string>();
            LicenseDictionary[key.ToString()] = value;
        }

        public override string ToString()
        {
            return LicenseDictionary == null ? "(none)" : string.Join(", ", LicenseDictionary.Select(entry => entry.Key + "=" + entry.Value));
        }
    }
}

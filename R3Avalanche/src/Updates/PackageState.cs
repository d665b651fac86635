using System;

namespace R3.Avalanche.Updates
{
    /// <summary>
    /// Registerd state of the package
    /// </summary>
    [Serializable]
    public enum PackageState
    {
        /// <summary>
        /// There is no information on the package
        /// </summary>
        New = 0,

        /// <summary>
        /// Package is downloading to the client
        /// </summary>
        Downloading = 1,

        /// <summary>
        /// Package was downloaded
        /// </summary>
        Downloaded = 2,

        /// <summary>
        /// Package failed to download
        /// </summary>
        DownloadFailed = 3,

        /// <summary>
        /// Package is installed
        /// </summary>
        Installed = 4
    }
}

/*
 * Callback for a package download error, with its id and message.
 */
namespace R3.Avalanche.Updates
{
    public delegate void PackageErrorDownloadEventHandler(string packageID, string errorMessage);
}

/*
 * Callback identifying a package by its id.
 */
namespace R3.Avalanche.Updates
{
    public delegate void PackageEventHandler(string packageID);
}

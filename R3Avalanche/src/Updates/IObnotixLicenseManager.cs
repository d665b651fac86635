/*
 * License operations that each return a bool and set a problemMessage. The byte array either
 * getter returns is the type that loading and saving take.
 */
namespace R3.Avalanche.Updates
{
    public interface IObnotixLicenseManager
    {
        bool GetLicenseBinaryFromServer(out byte[] licenseBinary, out string problemMessage);

        bool GetSavedLicenseBinary(out byte[] licenseBinary, out string problemMessage);

        bool AttemptToLoadLicense(byte[] licenseBinary, out string problemMessage);

        bool SaveSuccessfulLicenseKey(byte[] license_binary, out string problemMessage);
    }
}

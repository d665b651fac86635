/*
 * Packs an application id and an upload id into one unique-id string joined by a fixed delimiter,
 * and splits such strings back apart. Example: "app" and "42" give "app <||> 42". Splitting finds
 * the delimiter at index 3, so the application id is "app" and the upload id starts at 3 + 6 = 9,
 * giving "42". FormatUniqueId shows it as "app: 42".
 */
namespace R3.Avalanche.Types
{
    /// <summary>
    /// Converts between the old uniqueId (just a single string) and a new applicationId + uploadId
    /// </summary>
    static class DeferredDataIdConverter
    {
        private const string DELIMITER = " <||> ";

        public static string UniqueIdFromApplicationIdAndUploadId(
            string applicationId,
            string uploadId)
        {
            return applicationId + DELIMITER + uploadId;
        }

        public static string ApplicationIdFromUniqueId(string uniqueId)
        {
            // Splits at the first delimiter; if none is present, IndexOf returns -1 and
            // Substring(0, -1) throws ArgumentOutOfRangeException.
            int delimPosition = uniqueId.IndexOf(DELIMITER);
            return uniqueId.Substring(0, delimPosition);
        }

        public static string UploadIdFromUniqueId(string uniqueId)
        {
            int delimPosition = uniqueId.IndexOf(DELIMITER);
            return uniqueId.Substring(delimPosition + DELIMITER.Length);
        }

        public static void ApplicationIdAndUploadFromUniqueId(
            string uniqueId, 
            out string applicationId,
            out string uploadId)
        {
            int delimPosition = uniqueId.IndexOf(DELIMITER);
            applicationId = uniqueId.Substring(0, delimPosition);
            uploadId = uniqueId.Substring(delimPosition + DELIMITER.Length);
        }

        public static string FormatUniqueId(string uniqueId)
        {
            string applicationId;
            string uploadId;
            ApplicationIdAndUploadFromUniqueId(uniqueId, out applicationId, out uploadId);
            return string.Format("{0}: {1}", applicationId, uploadId);
        }
    }
}

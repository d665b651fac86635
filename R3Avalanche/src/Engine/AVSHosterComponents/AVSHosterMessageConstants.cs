/*
 * Maps the cloud management steps reported while an Avalanche server is brought up to the text a
 * client shows.
 */
using R3.Avalanche.Cloud.CloudComponents;

namespace R3.Avalanche.Engine.AVSHosterComponents
{
    /// <summary>
    /// The words a client shows for each step cloud management reports while it brings up an
    /// Avalanche server.
    /// </summary>
    public static class AVSHosterMessageConstants
    {
        /// <summary>
        /// Five steps get server wording; no other value has a case here.
        /// </summary>
        public static string GetCloudMessageEquivalent(CloudMessageConstants message)
        {
            switch (message)
            {
                case CloudMessageConstants.RequestServiceCreation:
                    return "Requesting server";
                case CloudMessageConstants.AllocatingCloudResource:
                    return "Allocating a machine for the server";
                case CloudMessageConstants.RunningCustomTask:
                    return "Starting server";
                case CloudMessageConstants.StoppingService:
                    return "Stopping server";
                case CloudMessageConstants.ServiceDisposed:
                    return "Server stopped";
                default:
                    // Any other step shows its enum member name as ToString gives it.
                    return message.ToString();
            }
        }
    }
}

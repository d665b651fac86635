/*
 * Adds camera features to conferencing: enabling video, choosing a device by name, and fetching or
 * being notified of remote contacts' latest photos.
 */
using System.Drawing;

namespace R3.Avalanche.Types
{
    public interface ICameraConferencingManager : IConferencingManager
    {
        bool VideoEnabled { get; set; }
        string SelectedCameraDeviceName { get; set; }
        event NewPhotoReceivedHandler OnNewPhotoReceived;

        Bitmap GetLatestPhotoForRemoteContact(string remoteLogin);
    }
}

/*
 * Called with the remote contact whose new photo has arrived.
 */
namespace R3.Avalanche.Types
{
	public delegate void NewPhotoReceivedHandler(string remoteContact);
}

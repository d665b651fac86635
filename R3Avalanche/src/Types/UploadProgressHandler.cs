/*
 * Callback reporting the amount transferred against the total size, as doubles.
 */
namespace R3.Avalanche.Types
{
    public delegate void UploadProgressHandler(double sizeTransferred, double transferSize);
}

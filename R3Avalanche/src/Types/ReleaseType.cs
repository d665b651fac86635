/*
 * Release stage of a build: development, beta or release.
 */
namespace R3.Avalanche.Types
{
    public enum ReleaseType
    {
        Development,
        Beta,
        Release
    }
}

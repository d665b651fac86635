/*
 * Whether sharing happens manually or automatically.
 */
namespace R3.Avalanche.Types
{
    public enum SharingMode
    {
        ManualSharing,

        AutomaticSharing,
    }
}

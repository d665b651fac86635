/*
 * Byte-sized choice of how an inject is presented.
 */
namespace R3.Avalanche.Types
{
    public enum InjectPresentationStyle : byte
    {
        Default,
        Unannounced,
        Unobtrusive,
        FullScreen
    }
}

/*
 * Slide animation: none, zoom in to centre, or zoom out from centre.
 */
namespace R3.Avalanche.Types
{
    public enum SlideAnimationStyle
    {
        None,

        ZoomInToCenter,

        ZoomOutFromCenter
    }
}

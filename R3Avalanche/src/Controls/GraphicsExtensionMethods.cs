/*
 * Turns a color into an opaque gray of its weighted brightness, and leaves Transparent as it is.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;


namespace R3.Avalanche.Controls
{
    public static class GraphicsExtensionMethods
    {

        public static Color ToGrayScale(this Color originalColor)
        {
            if (originalColor.Equals(Color.Transparent))
                return originalColor;
            // Red 255 alone gives 76.245, which is truncated to 76.
            int grayScale = (int)((originalColor.R * .299) + (originalColor.G * .587) + (originalColor.B * .114));
            return Color.FromArgb(grayScale, grayScale, grayScale);
        }
    }
}

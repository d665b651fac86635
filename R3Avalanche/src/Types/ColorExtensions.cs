using System.Windows.Media;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Color has format: A, R, G, B
    /// Look for operational extensions to Color here
    /// </summary>
    public static class ColorExtensions
    {
        public static long ToLong(this Color c)
        {
            // The shifts run in int, so an alpha of 128 or more gives a negative result; opaque
            // white (all bytes 0xFF) becomes -1.
            return (c.A << 24) + (c.R << 16) + (c.G << 8) + c.B;
        }

        public static Color ToColor(this long v)
        {
            // Each byte is masked out separately, so a negative value from ToLong still
            // round-trips. Bits above the low 32 are ignored.
            byte a = (byte) ((v & 0xff000000) >> 24);
            byte r = (byte)((v & 0x00ff0000) >> 16);
            byte g = (byte)((v & 0x0000ff00) >> 8);
            byte b = (byte)(v & 0x000000ff);

            return Color.FromArgb(a, r, g, b);
        }

        /// <summary>
        /// Create a new Color as defined by the existing color but with the provided alpha instead
        /// </summary>
        /// <param name="color"></param>
        /// <param name="newAlpha"></param>
        /// <returns></returns>
        public static Color ReplaceAlpha(this Color color, byte newAlpha)
        {
            return Color.FromArgb(newAlpha, color.R, color.G, color.B);
        }
    }
}

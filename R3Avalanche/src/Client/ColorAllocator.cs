using R3.Avalanche.Types;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace R3.Avalanche.Client
{
    /// <summary>
    /// Hands out marking colours in list order, so earlier entries are preferred and reordering the
    /// list changes which colour each session gets.
    /// </summary>
    public static class ColorAllocator
    {
        /// <summary>
        /// Color equality includes alpha and FromRgb gives full opacity, so a used colour with
        /// another alpha does not count as used. Once all 43 are taken, default(Color) comes back.
        /// A null list throws.
        /// </summary>
        public static Color GetUnusedColor(List<Color> usedColors)
        {
            return AvailableColors.FirstOrDefault(c => !usedColors.Contains(c));
        }

        /// <summary>
        /// Same as GetUnusedColor but compares ToLong() values; when every colour is used, the
        /// result is ToLong() of default(Color).
        /// </summary>
        public static long GetUnusedColorArgb(List<long> usedColorsArgb)
        {
            return AvailableColors.FirstOrDefault(c => !usedColorsArgb.Contains(c.ToLong())).ToLong();
        }

        private static List<Color> AvailableColors = new List<Color>()
            {
                    Color.FromRgb(49, 58, 254),     // 1  Very Light Blue
                    Color.FromRgb(255, 14, 0),      // 2  Very Light Red
                    Color.FromRgb(0, 219, 9),       // 3  Very Light Green
                    Color.FromRgb(0, 218, 194),     // 4  Very Light Turquoise
                    Color.FromRgb(240, 99, 20),     // 5  Very Light Orange
                    Color.FromRgb(250, 243, 7),     // 6  Very Light Yellow
                    Color.FromRgb(255, 0, 254),     // 7  Very Light Violet
                    Color.FromRgb(48, 131, 214),    // 8  Light Blue
                    Color.FromRgb(90, 5, 165),      // 9  Light Violet
                    Color.FromRgb(215, 31, 79),     // 10 Very Light Orange-Red
                    Color.FromRgb(63, 172, 26),     // 11 Medium Green
                    Color.FromRgb(170, 5, 213),     // 12 Light Purple
                    Color.FromRgb(2, 188, 129),     // 13 Medium Turquoise
                    Color.FromRgb(209, 73, 65),     // 14 Light Orange-Red
                    Color.FromRgb(213, 157, 26),    // 15 Light Orange
                    Color.FromRgb(130, 186, 255),   // 16 Light Light Blue
                    Color.FromRgb(255, 127, 148),   // 17 Light Pink
                    Color.FromRgb(128, 255, 108),   // 18 Light Light Green
                    Color.FromRgb(228, 119, 254),   // 19 Light Light Violet
                    Color.FromRgb(98, 255, 204),    // 20 Light Light Turquoise
                    Color.FromRgb(255, 148, 134),   // 21 Light Light Red/Orange
                    Color.FromRgb(253, 216, 126),   // 22 Light Light Orange
                    Color.FromRgb(9, 62, 129),      // 23 Very Dark Blue
                    Color.FromRgb(130, 3, 14),      // 24 Very Dark Red
                    Color.FromRgb(0, 111, 2),       // 25 Dark Green
                    Color.FromRgb(100, 0, 129),     // 26 Very Dark Purple
                    Color.FromRgb(0, 110, 74),      // 27 Dark Teal
                    Color.FromRgb(137, 11, 0),      // 28 Dark Red
                    Color.FromRgb(128, 89, 1),      // 29 Brown
                    Color.FromRgb(73, 43, 152),     // 30 Dark Violet
                    Color.FromRgb(152, 92, 53),     // 31 Dark Orange
                    Color.FromRgb(42, 142, 88),     // 32 Dark Turquoise
                    Color.FromRgb(154, 52, 112),    // 33 Dark Violet-Red
                    Color.FromRgb(57, 115, 141),    // 34 Dark Light Blue
                    Color.FromRgb(159, 134, 54),    // 35 Dark Orange-Yellow
                    Color.FromRgb(117, 154, 56),    // 36 Olive
                    Color.FromRgb(72, 18, 86),      // 37 Dark Purple
                    Color.FromRgb(85, 83, 21),      // 38 Dark Yellow
                    Color.FromRgb(20, 80, 78),      // 39 Dark Level
                    Color.FromRgb(86, 22, 23),      // 40 Dark Pust Color
                    Color.FromRgb(74, 91, 69),      // 41 Dark Mild Green
                    Color.FromRgb(24, 27, 80),      // 42 Dark Mild Blue
                    Color.FromRgb(23, 87, 21),      // 43 Dark Mild Green
            };
    }
}

using System.Collections.Generic;
using System.Drawing;

namespace R3.Avalanche.Utils
{
    /// <summary>
    /// One SolidBrush per colour, kept for the life of the process. Callers must not dispose the
    /// brushes they get.
    /// </summary>
    public static class BrushCache
    {
        static readonly Dictionary<int, SolidBrush> brushes = new Dictionary<int, SolidBrush>();
        static readonly object brushesLock = new object();

        public static Brush GetBrushForColor(Color color)
        {
            lock (brushesLock)
            {
                SolidBrush brush;
                if (!brushes.TryGetValue(color.ToArgb(), out brush))
                {
                    brush = new SolidBrush(color);
                    brushes[color.ToArgb()] = brush;
                }
                return brush;
            }
        }
    }
}

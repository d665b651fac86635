/*
 * Paints a text line's background into a rectangle, given the selection state and the line id.
 */
using System.Drawing;

namespace R3.Avalanche.Utils
{
    public delegate void TextLineBackgroundPainter(Graphics g, Rectangle b, bool selected, string lineId);
}

/*
 * Declares list-box entries that measure their height for a width, paint themselves with selected
 * and enabled flags, and test a filter string.
 */
using System.Drawing;

namespace R3.Avalanche.Types
{
    public interface IListboxItem
    {
        int CalculateHeight(Graphics g, int regionWidth);
        void PaintTo(Graphics g, Rectangle b, bool selected, bool enabled);
        bool PassesFilter(string filter);
    }
}

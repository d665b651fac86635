using System.Drawing;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Support for printing reports through the spooler
    /// </summary>
    public interface IPrintableElement
    {
        /// <summary>
        /// Height for the given usable width; DrawForPrinter later receives the bounds to paint
        /// into.
        /// </summary>
        int CalculateHeightForPrinter(ReportPrintDocument document, Graphics graphics, int usableWidth);
        void DrawForPrinter(ReportPrintDocument document, int yPos, Graphics graphics, Rectangle elementBounds);
    }
}

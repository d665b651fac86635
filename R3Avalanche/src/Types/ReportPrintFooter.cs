/*
 * Footer element that takes no height and draws nothing, so the element loop has space down to the
 * bottom margin.
 */
using System.Drawing;


namespace R3.Avalanche.Types
{
    public class ReportPrintFooter : IPrintableElement
    {
        public int CalculateHeightForPrinter(ReportPrintDocument document, Graphics graphics, int usableWidth)
        {
            // leave as 0 for now.
            return 0;
        }

        public void DrawForPrinter(ReportPrintDocument document, int yPos, Graphics graphics, Rectangle elementBounds)
        {
        }
    }
}

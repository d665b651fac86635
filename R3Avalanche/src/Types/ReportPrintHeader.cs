/*
 * Header element that takes no height and draws nothing, so elements start right at the top
 * margin.
 */
using System.Drawing;


namespace R3.Avalanche.Types
{
    public class ReportPrintHeader : IPrintableElement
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

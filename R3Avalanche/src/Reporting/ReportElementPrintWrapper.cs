/*
 * Adapts a report element to the printing interface by forwarding height calculation and painting
 * to the wrapped element; the print document and vertical position arguments are not used.
 */
using System.Drawing;
using R3.Avalanche.Types;

namespace R3.Avalanche.Reporting {
    public class ReportElementPrintWrapper : IPrintableElement
    {
        private IReportElement element;

        public ReportElementPrintWrapper(IReportElement element)
        {
            this.element = element;
        }

        public int CalculateHeightForPrinter(ReportPrintDocument document, Graphics graphics, int usableWidth)
        {
            return element.CalculateHeight(graphics, usableWidth);
        }

        public void DrawForPrinter(ReportPrintDocument document, int yPos, Graphics graphics, Rectangle elementBounds)
        {
            element.PaintTo(graphics, elementBounds, false);
        }
    }
}

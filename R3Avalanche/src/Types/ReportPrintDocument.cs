/*
 * Lays out a list of printable elements across pages, drawing a header and footer on each page and
 * stacking elements downward between them. pageNum and printIndex persist between OnPrintPage
 * calls, which resume from the next unprinted element. OnBeginPrint resets both counters so that
 * each print job starts from the first element.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Collections;
using System.ComponentModel;
using R3.Avalanche.Utils;


namespace R3.Avalanche.Types
{
    [DesignerCategory("code")]
    public class ReportPrintDocument : PrintDocument
    {
        int pageNum;
        int printIndex;

        private ArrayList elements = new ArrayList();
        private IPrintableElement header = new ReportPrintHeader();
        private IPrintableElement footer = new ReportPrintFooter();

        public ReportPrintDocument()
        {
        }

        public void AddPrintElement(IPrintableElement element)
        {
            elements.Add(element);
        }

        protected override void OnBeginPrint(PrintEventArgs e)
        {
            base.OnBeginPrint(e);
            pageNum = 0;
            printIndex = 0;
        }

        protected override void OnPrintPage(PrintPageEventArgs e)
        {
            base.OnPrintPage(e);

            var marginBounds = e.MarginBounds;
            pageNum++;

            int usableWidth = e.MarginBounds.Width;

            // Print header.
            int headerHeight = header.CalculateHeightForPrinter(this, e.Graphics, usableWidth);
            header.DrawForPrinter(this, e.MarginBounds.Top, e.Graphics, e.MarginBounds);

            // Print footer.
            int footerHeight = footer.CalculateHeightForPrinter(this, e.Graphics, usableWidth);
            footer.DrawForPrinter(this, e.MarginBounds.Bottom - footerHeight, e.Graphics, e.MarginBounds);          

            // Elements start just below the header. Example: a top margin of 100 with a header
            // height of 0 starts at 100.
            int yPos = marginBounds.Top + headerHeight;

            // Loop through items until go past end of page.
            bool hasMorePages = false;
            int itemsPrintedThisPage = 0;
            while (printIndex < elements.Count)
            {
                IPrintableElement element = (IPrintableElement)elements[printIndex];

                int elementHeight = element.CalculateHeightForPrinter(this, e.Graphics, usableWidth);

                // An element that does not fit is deferred to the next page, unless it is the
                // first element on the page. In that case it is drawn even if it overflows, so
                // printing always moves forward.
                if (yPos + elementHeight > marginBounds.Bottom)
                {
                    if (itemsPrintedThisPage != 0)
                    {
                        hasMorePages = true;
                        break;
                    }
                }

                Rectangle elementBounds = new Rectangle(e.MarginBounds.Left, yPos, e.MarginBounds.Width, elementHeight);
                element.DrawForPrinter(this, yPos, e.Graphics, elementBounds);


                yPos += elementHeight;
                printIndex++;
                itemsPrintedThisPage++;
            }

            Devel.DebugWriteLine("Finished printing page. MorePages={0}", hasMorePages);

            // Left false once every element has been placed, which ends the job.
            e.HasMorePages = hasMorePages;
        }
    }
}

/*
 * Draws one update package as a list row. buildLines fills the shared TextPaintHelper with a gap,
 * a bold title, a grey detail line, the optional description and failure lines, and a closing gap.
 * CalculateHeight and PaintTo each rebuild those lines before using the helper, so the measured
 * height and the painted rows reflect the package's state at that moment.
 */
using System.Drawing;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Updates
{
    /// <summary>
    /// One update package in the update list: its name and version, release date, download size,
    /// description and download state. The lines are rebuilt on every measure and paint, so a
    /// change of the package's state shows at the next repaint.
    /// </summary>
    public class MonitoredPackageListItem : IListboxItem
    {
        static readonly Color ALMOST_BLACK = Color.FromArgb(40, 40, 40);
        static readonly Color DISABLED_COLOR = Color.FromArgb(222, 228, 248);
        const int MARGIN = 5;

        private readonly MonitoredPackageDetails package;
        /// <summary>
        /// Holds only the lines of the latest build, because each buildLines call resets it first;
        /// lines therefore never pile up across repaints.
        /// </summary>
        private readonly TextPaintHelper helper = new TextPaintHelper();

        public MonitoredPackageListItem(IPackageManager packageManager, MonitoredPackageDetails package)
        {
            this.package = package;
        }

        public MonitoredPackageDetails Package
        {
            get { return package; }
        }

        void buildLines()
        {
            var info = package.Info;
            helper.Reset();
            helper.AddGap(6);
            helper.AddLine(MARGIN, string.Format("{0} {1}", info.PackageName, info.PackageVersion), ClientFonts.Tahoma_8pt_Bold, ALMOST_BLACK);
            // The size is shown in MiB, so 5,242,880 bytes gives 5.00 MB, and the package's
            // current state closes the line.
            helper.AddLine(MARGIN, string.Format("Released {0:d} - {1:0.00} MB - {2}", info.FormattedReleaseDate, info.PackageSizeInBytes / (1024f * 1024f), package.State), ClientFonts.Tahoma_8pt, Color.Gray);
            if (!string.IsNullOrEmpty(info.Description))
            {
                helper.AddLine(MARGIN, info.Description, ClientFonts.Tahoma_8pt, ALMOST_BLACK);
            }
            // The red failure line appears only for a failed download that carries a non-empty
            // message.
            if (package.State == PackageState.DownloadFailed && !string.IsNullOrEmpty(package.FailureMessage))
            {
                helper.AddLine(MARGIN, package.FailureMessage, ClientFonts.Tahoma_8pt, Color.Firebrick);
            }
            helper.AddGap(3);
        }

        public int CalculateHeight(Graphics g, int regionWidth)
        {
            buildLines();
            return helper.CalculateHeight(g, regionWidth);
        }

        public void PaintTo(Graphics g, Rectangle b, bool selected, bool enabled)
        {
            buildLines();
            GraphicsUtils.PaintListItemBackground(g, b, selected, enabled, Color.White, DISABLED_COLOR);
            helper.PaintTo(g, b, selected);
        }

        public bool PassesFilter(string filter)
        {
            // The name and the description are joined with no separator, so one filter string is
            // matched against both at once.
            return Utilities.PassesFilter(filter, package.Info.PackageName + package.Info.Description);
        }

        public override string ToString()
        {
            return package.ToString();
        }
    }
}

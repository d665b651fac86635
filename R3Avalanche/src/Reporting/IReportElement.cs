using System.Drawing;
using R3.Avalanche.Client;
using R3.Avalanche.Timeline;
using R3.Avalanche.Types;

namespace R3.Avalanche.Reporting
{
    /// <summary>
    /// This interface is used by the PreSession and PostSession reports. It is a leftover.
    /// </summary> 
    public interface IReportElement
    {
        /// <summary>
        /// Timeline item to which this reportability applies
        /// </summary>
        ITimelineItem TimelineItem { get; }

        /// <summary>
        /// Calculate how many pixels high this element will be if rendered at the specified width
        /// </summary>
        int CalculateHeight(Graphics g, int regionWidth);

        /// <summary>
        /// Paint this element onto the specified graphics surface
        /// </summary>
        void PaintTo(Graphics g, Rectangle b, bool selected);

        /// <summary>
        /// Returns true when this element should be reported to the parameter user
        /// </summary>
        bool DoesThisElementApplyToUser(string login);
    }
}

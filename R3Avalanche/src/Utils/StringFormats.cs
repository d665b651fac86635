using System.Drawing;

namespace R3.Avalanche.UI
{
    /// <summary>
    /// Shared StringFormat instances for painting text; callers must not change or dispose them.
    /// </summary>
    public static class StringFormats
    {
        public static readonly StringFormat LeftTopAlign = new StringFormat
        {
            Alignment = StringAlignment.Near,
            LineAlignment = StringAlignment.Near
        };
    }
}

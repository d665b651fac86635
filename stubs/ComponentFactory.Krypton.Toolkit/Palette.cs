// Stand-in for the Krypton Toolkit's palette types (ComponentFactory.Krypton.Toolkit), which are not served.
// Written from the callers in R3Avalanche: the state values (back, border, content) that its controls set, and the
// painting that the stand-in controls do with them.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    public enum InheritBool { Inherit, True, False }

    public enum ButtonStyle { Standalone, LowProfile }

    public enum PaletteRelativeAlign { Inherit, Near, Center, Far }

    public enum PaletteColorStyle
    {
        Inherit, Solid, Linear, LinearVertical45Degrees, RadialGhostFill, OneNote,
        ExpertPressed, ExpertTracking, ExpertSquareHighlight2
    }

    [Flags]
    public enum PaletteDrawBorders
    {
        None = 0, Top = 1, Bottom = 2, Left = 4, Right = 8, All = Top | Bottom | Left | Right
    }

    /// <summary>Background values: one or two colours and how they blend.</summary>
    public class PaletteBack
    {
        public Color Color1 { get; set; } = Color.Empty;
        public Color Color2 { get; set; } = Color.Empty;
        public PaletteColorStyle ColorStyle { get; set; } = PaletteColorStyle.Inherit;
        public InheritBool Draw { get; set; } = InheritBool.Inherit;
    }

    /// <summary>Border values.</summary>
    public class PaletteBorder : PaletteBack
    {
        public PaletteDrawBorders DrawBorders { get; set; } = PaletteDrawBorders.All;
        public int Rounding { get; set; } = -1;
        public int Width { get; set; } = -1;
    }

    public class PaletteContentText
    {
        public Color Color1 { get; set; } = Color.Empty;
        public Font Font { get; set; }
        public PaletteRelativeAlign TextH { get; set; } = PaletteRelativeAlign.Inherit;
    }

    public class PaletteContent
    {
        public int AdjacentGap { get; set; } = -1;
        public InheritBool DrawFocus { get; set; } = InheritBool.Inherit;
        public Font Font { get; set; }
        public Padding Padding { get; set; } = new Padding(-1);
        public PaletteContentText ShortText { get; } = new PaletteContentText();
    }

    /// <summary>Back, border and content values of one state.</summary>
    public class PaletteTriple
    {
        public PaletteBack Back { get; } = new PaletteBack();
        public PaletteBorder Border { get; } = new PaletteBorder();
        public PaletteContent Content { get; } = new PaletteContent();
    }

    /// <summary>The common or override values, consulted beside the state values.</summary>
    public class PaletteTripleRedirect : PaletteTriple
    {
    }

    /// <summary>Back and border values of a container.</summary>
    public class PaletteDouble
    {
        public PaletteBack Back { get; } = new PaletteBack();
        public PaletteBorder Border { get; } = new PaletteBorder();
    }

    /// <summary>The colour of a border edge line.</summary>
    public class PaletteBorderEdge
    {
        public Color Color1 { get; set; } = Color.Empty;
    }

    /// <summary>The input control values (its content font).</summary>
    public class PaletteInputControlTripleRedirect
    {
        internal Action<Font> FontChanged;
        public PaletteInputControlContent Content { get; }

        public PaletteInputControlTripleRedirect()
        {
            Content = new PaletteInputControlContent(this);
        }
    }

    public class PaletteInputControlContent
    {
        readonly PaletteInputControlTripleRedirect owner;
        Font font;

        internal PaletteInputControlContent(PaletteInputControlTripleRedirect owner)
        {
            this.owner = owner;
        }

        public Font Font
        {
            get { return font; }
            set { font = value; owner.FontChanged?.Invoke(value); }
        }
    }

    /// <summary>Paints backgrounds and borders from palette values.</summary>
    static class PaletteRenderer
    {
        /// <summary>The first colour that is set, or the fallback.</summary>
        public static Color First(Color fallback, params Color[] colors)
        {
            foreach (var color in colors)
                if (!color.IsEmpty)
                    return color;
            return fallback;
        }

        public static void FillBack(Graphics g, Rectangle rect, Color color1, Color color2, PaletteColorStyle style)
        {
            if (rect.Width <= 0 || rect.Height <= 0)
                return;
            if (color2.IsEmpty || style == PaletteColorStyle.Solid)
            {
                using (var brush = new SolidBrush(color1))
                    g.FillRectangle(brush, rect);
                return;
            }
            float angle = style == PaletteColorStyle.LinearVertical45Degrees ? 45f : 90f;
            using (var brush = new LinearGradientBrush(rect, color1, color2, angle))
                g.FillRectangle(brush, rect);
        }

        public static void DrawBorder(Graphics g, Rectangle rect, Color color, int width, PaletteDrawBorders borders)
        {
            if (width <= 0 || borders == PaletteDrawBorders.None)
                return;
            using (var pen = new Pen(color, width) { Alignment = PenAlignment.Inset })
            {
                int right = rect.Right - 1, bottom = rect.Bottom - 1;
                if ((borders & PaletteDrawBorders.Top) != 0) g.DrawLine(pen, rect.Left, rect.Top, right, rect.Top);
                if ((borders & PaletteDrawBorders.Bottom) != 0) g.DrawLine(pen, rect.Left, bottom, right, bottom);
                if ((borders & PaletteDrawBorders.Left) != 0) g.DrawLine(pen, rect.Left, rect.Top, rect.Left, bottom);
                if ((borders & PaletteDrawBorders.Right) != 0) g.DrawLine(pen, right, rect.Top, right, bottom);
            }
        }
    }
}

// Stand-in for the Krypton Toolkit's buttons (ComponentFactory.Krypton.Toolkit), which are not served.
// Windows Forms buttons that paint their background, border, image and text from the palette state values that
// R3Avalanche sets on them.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    /// <summary>The text, extra text and image that a button shows.</summary>
    public class ButtonValues
    {
        readonly Action changed;
        string text = string.Empty;
        string extraText = string.Empty;
        Image image;

        internal ButtonValues(Action changed)
        {
            this.changed = changed;
        }

        public string Text
        {
            get { return text; }
            set { text = value ?? string.Empty; changed(); }
        }

        public string ExtraText
        {
            get { return extraText; }
            set { extraText = value ?? string.Empty; changed(); }
        }

        public Image Image
        {
            get { return image; }
            set { image = value; changed(); }
        }
    }

    public class KryptonButton : Button
    {
        bool tracking;
        bool pressed;
        ButtonStyle buttonStyle = ButtonStyle.Standalone;

        public KryptonButton()
        {
            Values = new ButtonValues(valuesChanged);
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        }

        void valuesChanged()
        {
            base.Text = Values.Text;
            Invalidate();
        }

        public ButtonValues Values { get; }

        public PaletteTripleRedirect StateCommon { get; } = new PaletteTripleRedirect();
        public PaletteTriple StateNormal { get; } = new PaletteTriple();
        public PaletteTriple StateTracking { get; } = new PaletteTriple();
        public PaletteTriple StatePressed { get; } = new PaletteTriple();
        public PaletteTriple StateDisabled { get; } = new PaletteTriple();
        public PaletteTripleRedirect OverrideFocus { get; } = new PaletteTripleRedirect();
        public PaletteTripleRedirect OverrideDefault { get; } = new PaletteTripleRedirect();

        [DefaultValue(ButtonStyle.Standalone)]
        public ButtonStyle ButtonStyle
        {
            get { return buttonStyle; }
            set { buttonStyle = value; Invalidate(); }
        }

        public override string Text
        {
            get { return Values.Text; }
            set { Values.Text = value; }
        }

        protected bool IsTracking { get { return tracking; } }
        protected bool IsPressed { get { return pressed; } }

        /// <summary>The state values for the current look (disabled, pressed, tracking or normal).</summary>
        protected virtual PaletteTriple CurrentState
        {
            get
            {
                if (!Enabled) return StateDisabled;
                if (pressed) return StatePressed;
                if (tracking) return StateTracking;
                return StateNormal;
            }
        }

        protected override void OnMouseEnter(EventArgs e) { tracking = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { tracking = false; pressed = false; Invalidate(); base.OnMouseLeave(e); }
        protected override void OnMouseDown(MouseEventArgs e) { if (e.Button == MouseButtons.Left) { pressed = true; Invalidate(); } base.OnMouseDown(e); }
        protected override void OnMouseUp(MouseEventArgs e) { pressed = false; Invalidate(); base.OnMouseUp(e); }

        protected override void OnPaint(PaintEventArgs pe)
        {
            var g = pe.Graphics;
            var rect = ClientRectangle;
            var state = CurrentState;
            var overrides = Focused ? OverrideFocus : (IsDefault ? OverrideDefault : null);
            var layers = overrides != null ? new PaletteTriple[] { overrides, state, StateCommon } : new PaletteTriple[] { state, StateCommon };

            using (var parentBack = new SolidBrush(Parent != null ? Parent.BackColor : BackColor))
                g.FillRectangle(parentBack, rect);

            bool lowProfileIdle = buttonStyle == ButtonStyle.LowProfile && state == StateNormal && overrides == null;
            if (!lowProfileIdle && resolveDraw(layers, true, t => t.Back.Draw))
            {
                var back1 = PaletteRenderer.First(SystemColors.ControlLightLight, Array.ConvertAll(layers, t => t.Back.Color1));
                var back2 = PaletteRenderer.First(Color.Empty, Array.ConvertAll(layers, t => t.Back.Color2));
                var style = firstStyle(Array.ConvertAll(layers, t => t.Back.ColorStyle));
                PaletteRenderer.FillBack(g, rect, back1, back2, style);
            }
            if (!lowProfileIdle && resolveDraw(layers, true, t => t.Border.Draw))
            {
                var borderColor = PaletteRenderer.First(SystemColors.ControlDark, Array.ConvertAll(layers, t => t.Border.Color1));
                int width = 1;
                foreach (var t in layers) if (t.Border.Width >= 0) { width = t.Border.Width; break; }
                PaletteRenderer.DrawBorder(g, rect, borderColor, width, state.Border.Draw == InheritBool.False ? PaletteDrawBorders.None : StateCommon.Border.DrawBorders);
            }

            var content = Rectangle.Inflate(rect, -3, -3);
            int gap = 3;
            foreach (var t in layers) if (t.Content.AdjacentGap >= 0) { gap = t.Content.AdjacentGap; break; }
            var image = Values.Image;
            if (image != null)
            {
                var imageRect = new Rectangle(content.Left, content.Top + (content.Height - image.Height) / 2, image.Width, image.Height);
                if (string.IsNullOrEmpty(Values.Text))
                    imageRect.X = content.Left + (content.Width - image.Width) / 2;
                if (Enabled)
                    g.DrawImage(image, imageRect);
                else
                    ControlPaint.DrawImageDisabled(g, image, imageRect.X, imageRect.Y, BackColor);
                content = Rectangle.FromLTRB(imageRect.Right + gap, content.Top, content.Right, content.Bottom);
            }
            if (!string.IsNullOrEmpty(Values.Text))
            {
                Font font = null;
                var textColor = Color.Empty;
                foreach (var t in layers)
                {
                    if (font == null) font = t.Content.ShortText.Font;
                    if (textColor.IsEmpty) textColor = t.Content.ShortText.Color1;
                }
                if (textColor.IsEmpty) textColor = ForeColor;
                var flags = TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis |
                    (image == null ? TextFormatFlags.HorizontalCenter : TextFormatFlags.Left);
                TextRenderer.DrawText(g, Values.Text, font ?? Font, content, Enabled ? textColor : SystemColors.GrayText, flags);
            }
            if (Focused && ShowFocusCues && resolveDraw(layers, false, t => t.Content.DrawFocus))
                ControlPaint.DrawFocusRectangle(g, Rectangle.Inflate(rect, -2, -2));
        }

        static bool resolveDraw(PaletteTriple[] layers, bool fallback, Func<PaletteTriple, InheritBool> value)
        {
            foreach (var t in layers)
            {
                var v = value(t);
                if (v != InheritBool.Inherit) return v == InheritBool.True;
            }
            return fallback;
        }

        static PaletteColorStyle firstStyle(PaletteColorStyle[] styles)
        {
            foreach (var s in styles) if (s != PaletteColorStyle.Inherit) return s;
            return PaletteColorStyle.Linear;
        }
    }

    public class KryptonCheckButton : KryptonButton
    {
        bool isChecked;

        public PaletteTriple StateCheckedNormal { get; } = new PaletteTriple();
        public PaletteTriple StateCheckedTracking { get; } = new PaletteTriple();
        public PaletteTriple StateCheckedPressed { get; } = new PaletteTriple();

        [DefaultValue(false)]
        public bool Checked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                Invalidate();
                CheckedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler CheckedChanged;

        protected override PaletteTriple CurrentState
        {
            get
            {
                if (!isChecked || !Enabled) return base.CurrentState;
                if (IsPressed) return StateCheckedPressed;
                if (IsTracking) return StateCheckedTracking;
                return StateCheckedNormal;
            }
        }

        protected override void OnClick(EventArgs e)
        {
            Checked = !Checked;
            base.OnClick(e);
        }
    }
}

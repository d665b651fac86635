using System.Drawing;

namespace R3.Avalanche.Client {
    // These are the system colors specified for use in Avalanche. 
    // Forms and controls should NOT use any standard system colors
    public class ClientColors {
        /// <summary>
        /// FromArgb with three arguments gives fully opaque colours. These are static fields, not
        /// readonly, so any assignment changes the colour everywhere it is used.
        /// </summary>
        public static Color AvalancheBlue = Color.FromArgb(53, 135, 255);
        public static Color AvalancheBlueText = Color.FromArgb(0, 96, 237);
        public static Color AvalanchePanel = Color.FromArgb(230, 232, 243);
        public static Color AvalancheHeaderText = Color.FromArgb(27, 78, 131);
        public static Color AvalancheValueText = Color.FromArgb(90, 107, 124);
        public static Color AlmostBlack = Color.FromArgb(40, 40, 40);

        public static Color KryptonLabelText = Color.FromArgb(0, 50, 120);

        // debrief result header color
        public static Color DebriefResultHeader = Color.FromArgb(107, 131, 171);

        // Disabled Textbox On White Background
        public static Color DisabledTextBoxOnWhiteBG = Color.FromArgb(245, 249, 255);

        public static Color DisabledTextBoxText = Color.FromArgb(132, 132, 135);

        public static Color EnabledEditorArea = Color.White;
        public static Color DisabledEditorArea = Color.FromArgb(223, 225, 238);

        public static Color HilitedWhite = Color.FromArgb(255, 255, 220);
    }
}

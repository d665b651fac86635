/*
 * Holds the display settings for one column of a TableDisplayPanel: header text, fonts, colours,
 * padding, alignment and a relative width weight. The panel reads these values while painting and
 * uses its own font or fore colour instead when a font here is null or a colour is Color.Empty.
 * Deriving from Component lets the Windows Forms designer edit and serialize columns, while the
 * attributes keep the column out of the toolbox and the component tray.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace R3.Avalanche.Controls
{
    /// <summary>
    /// Manages the properties of a single column in a TableDisplayPanel
    /// </summary>
    [Serializable]
    [DesignTimeVisible(false)]
    [ToolboxItem(false)]
    public class TableDisplayColumn : Component
    {
        #region Member variables

        /// <summary>
        /// Shared by the constructor and the DefaultValue attribute on HeaderText, so the designer
        /// does not write out the title of a column that still has this default.
        /// </summary>
        private const string DEFAULT_TITLE = "Title";

        string headerText;
        Font headerFont;
        Color headerForeColor;
        Padding headerPadding;
        ContentAlignment headerAlignment;
        Font cellFont;
        Color cellForeColor;
        Color cellAlternateForeColor;
        Padding cellPadding;
        int widthRatio;
        ContentAlignment cellAlignment;

        #endregion

        #region Public interface

        /// <summary>
        /// Colours stay Color.Empty and fonts stay null here, which the panel treats as "use the
        /// panel's own setting".
        /// </summary>
        public TableDisplayColumn()
        {
            headerText = DEFAULT_TITLE;
            widthRatio = 50;
            cellPadding = Padding.Empty;
            headerAlignment = ContentAlignment.MiddleLeft;
            cellAlignment = ContentAlignment.MiddleLeft;
        }

        [DefaultValue(DEFAULT_TITLE)]
        public string HeaderText
        {
            get { return headerText; }
            set { headerText = value; }
        }

        public Color HeaderForeColor
        {
            get { return headerForeColor; }
            set { headerForeColor = value; }
        }

        [DefaultValue(null)]
        public Font HeaderFont
        {
            get { return headerFont; }
            set { headerFont = value; }
        }

        [DefaultValue(null)]
        public Font CellFont
        {
            get { return cellFont; }
            set { cellFont = value; }
        }

        public Color CellForeColor
        {
            get { return cellForeColor; }
            set { cellForeColor = value; }
        }

        public Color CellAlternateForeColor
        {
            get { return cellAlternateForeColor; }
            set { cellAlternateForeColor = value; }
        }

        public ContentAlignment CellAlignment
        {
            get { return cellAlignment; }
            set { cellAlignment = value; }
        }

        public Padding CellPadding
        {
            get { return cellPadding; }
            set { cellPadding = value; }
        }

        public Padding HeaderPadding
        {
            get { return headerPadding; }
            set { headerPadding = value; }
        }

        public ContentAlignment HeaderAlignment
        {
            get { return headerAlignment; }
            set { headerAlignment = value; }
        }

        /// <summary>
        /// A relative weight, not pixels: the panel gives this column WidthRatio divided by the sum
        /// of all ratios of its width, e.g. ratios 50 and 150 on a 400-pixel panel give 100 and 300
        /// pixels.
        /// </summary>
        public int WidthRatio
        {
            get { return widthRatio; }
            set { widthRatio = value; }
        }
        /// <summary>
        /// A freshly constructed column yields Column 'Title' WidthRatio=50.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Column '{0}' WidthRatio={1}", headerText, widthRatio);
        }
        #endregion
    }
}

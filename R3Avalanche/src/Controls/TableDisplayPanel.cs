/*
 * Draws a read-only table inside a Panel from a list of column definitions and a grid of cell
 * texts, with painted row 0 reserved for the column headers. Cell texts come from
 * DefaultCellContents, which parses delimited lines into a dictionary keyed by (column, data row).
 * Each paint computes column widths from the ratios, then walks every row and column and asks the
 * get* helpers for text, font, colour, alignment and padding, where per-column settings take
 * precedence over panel-wide ones. Property setters call Invalidate so changes repaint, and mouse
 * presses are reported through OnCellMouseDown with a nullable cell. The file also holds a typed
 * column collection and a collection editor that creates TableDisplayColumn items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using R3.Avalanche.Utils;
using System.Collections;

namespace R3.Avalanche.Controls
{
    /// <summary>
    /// Panel with custom caption/grid display.
    /// Behaves similar to DataGridView but meant for fixed-length captions and static grid columns with dynamic contents.
    /// </summary>
    public class TableDisplayPanel : Panel
    {
        #region Member variables

        /// <summary>
        /// Used both to split and to rebuild each line of DefaultCellContents; changing it after
        /// the text was set does not re-parse the stored cells.
        /// </summary>
        string cellDelimiter = "|";
        List<TableDisplayColumn> columns;
        /// <summary>
        /// OnPaint uses this same height for the header row and for every data row, and the mouse
        /// hit test divides by it.
        /// </summary>
        int rowHeight;
        /// <summary>
        /// Stored one higher than the public RowCount; OnPaint draws rows 0 through this value
        /// inclusive, row 0 being the header.
        /// </summary>
        int rowCount;
        Font rowHeaderFont = new Font("Segoe UI", 11F);
        Font cellFont = new Font("Segoe UI", 9F);
        Color rowHeaderForeColor = Color.DimGray;
        Color backColorAlternate;
        Color foreColorAlternate = Color.DimGray;
        Color gridColor;
        /// <summary>
        /// Keys are Point(X = column, Y = data row counted from 0); a missing key paints as an
        /// empty cell.
        /// </summary>
        Dictionary<Point, string> defaultCellContents;

        #endregion

        #region Public interface

        public TableDisplayPanel()
        {
            // Prevents flickering caused by the default windows double-buffering and forcing OnPaintBackground calls
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.Opaque, true);
            // Set default cell colors
            BackColor = Color.White;
            ForeColor = Color.DimGray;
            BackColorAlternate = Color.WhiteSmoke;
            ForeColorAlternate = Color.DimGray;
            GridColor = Color.Gainsboro;
            
            columns = new List<TableDisplayColumn>();
            rowHeight = 24;
            defaultCellContents = new Dictionary<Point, string>();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // Needed because the Opaque style makes the base class skip background painting;
            // without this clear, old pixels would remain below the last drawn row.
            g.Clear(BackColor);
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            // With no columns only the background is drawn; the code below indexes
            // columnOffsets[0] and columnWidth[0].
            if ((columns != null) && (columns.Count > 0))
            {
                // Compute the column width by replacing the width ratios with percentages of the panel width
                int total_width_ratios = columns.Sum(c => c.WidthRatio);
                // Each width is truncated to an int, so widths can sum to less than Width: with
                // Width 301 and ratios 50/50 both columns get 150 and the rightmost pixel gets
                // only the row background.
                List<int> columnWidth = new List<int>(columns.Select(c => (int)((float)Width * (float)c.WidthRatio / total_width_ratios)).ToArray());
                // Compute the column x offsets by summing the widths of the preceding columns
                int[] columnOffsets = new int[columns.Count];
                columnOffsets[0] = 0;
                for (int i = 1; i < columns.Count; i++)
                {
                    // Example: widths 100, 200 and 100 give offsets 0, 100 and 300.
                    columnOffsets[i] = columnOffsets[i - 1] + columnWidth[i - 1];
                }

                // Enumerate the rows
                for (int row = 0; row <= rowCount; row++)
                {
                    // Fill the row background
                    bool isAlternate = ((row != 0) && ((row % 2) == 0));									// Columns header row is row #0; DO NOT ALTERNATE THE BACKGROUND COLOR
                    // Row 0 and odd rows use BackColor; rows 2, 4, 6 and so on use
                    // backColorAlternate.
                    Brush brush = new SolidBrush(isAlternate ? backColorAlternate : BackColor);
                    // Rows stack from the top at multiples of rowHeight; rows below the panel's
                    // height are still drawn and simply clipped.
                    Rectangle rowRect = new Rectangle(0, row * rowHeight, Width, rowHeight);
                    g.FillRectangle(brush, rowRect);
                    
                    // Enumerate the columns
                    for (int col = 0; col < columns.Count; col++)
                    {
                        // Draw the cell contents
                        Rectangle cellRect = new Rectangle(columnOffsets[col], row * rowHeight, columnWidth[col], rowHeight);
                        string text        = getCellText(col, row);
                        Font   font        = getCellFont(col, row);
                        Brush  foreBrush   = new SolidBrush(getCellForeColor(col, row));
                        ContentAlignment alignment = getCellAlignment(col, row);
                        Padding padding    = getCellPadding(col, row);
                        // Padding.Horizontal and Vertical are left+right and top+bottom, so
                        // padding 4 on every side turns a 100x24 cell at (0,0) into a 92x16 text
                        // area at (4,4).
                        Rectangle paddedCellRect = new Rectangle(cellRect.Left + padding.Left, cellRect.Top + padding.Top, cellRect.Width - padding.Horizontal, cellRect.Height - padding.Vertical);
                        // Empty and missing cells draw nothing, leaving only the row background.
                        if (!string.IsNullOrEmpty(text))
                            g.DrawString(text, font, foreBrush, paddedCellRect, getStringFormat(alignment));
                    }
                }

                // Draw the table grid
                g.DrawLine(new Pen(gridColor), columnWidth[0], 0, columnWidth[0], Height);
                // Together with the line above, only two grid lines are drawn: a vertical one at
                // the right edge of the first column and a horizontal one under the header row.
                g.DrawLine(new Pen(gridColor), 0, rowHeight, Width, rowHeight);
            }
        }

        #region Columns definition

        /// <summary>
        /// Content visibility makes the designer serialize each column in the list rather than
        /// assign the list itself, which has no setter.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public List<TableDisplayColumn> Columns
        {
            get { return columns; }
        }
        /// <summary>
        /// Picked up by the designer through the ShouldSerialize naming pattern, so an empty column
        /// list is not written to the form code.
        /// </summary>
        public bool ShouldSerializeColumns()
        {
            return columns.Count > 0;
        }
        /// <summary>
        /// Counterpart picked up through the Reset naming pattern; removes every column and
        /// repaints.
        /// </summary>
        public void ResetColumns()
        {
            columns.Clear();
            Invalidate();
        }

        #endregion

        #region Custom cell contents

        public string CellDelimiter
        {
            get { return cellDelimiter; }
            set { cellDelimiter = value; }
        }

        /// <summary>
        /// Gets or sets the number of rows (not including the column header row)
        /// </summary>
        public int RowCount
        {
            // Example: after RowCount = 3 the field holds 4 and this returns 3; after
            // DefaultCellContents stores two lines, the field holds 2 and this returns 1.
            get { return rowCount - 1; }
            set { rowCount = value + 1; Invalidate(); }
        }

        /// <summary>
        /// Gets or sets the height of each cell (not including the column header rows)
        /// </summary>
        public int RowHeight
        {
            get { return rowHeight; }
            set { rowHeight = value; Invalidate(); }
        }

        /// <summary>
        /// Gets or sets the background color of alternate rows in the table.
        /// </summary>
        public Color BackColorAlternate
        {
            get { return backColorAlternate; }
            set { backColorAlternate = value; Invalidate(); }
        }

        /// <summary>
        /// Gets or sets the color of the table lines separating rows and cells.
        /// </summary>
        public Color GridColor
        {
            get { return gridColor; }
            set { gridColor = value; Invalidate(); }
        }

        public Font RowHeaderFont
        {
            get { return rowHeaderFont; }
            set { rowHeaderFont = value; Invalidate(); }
        }

        public Font CellFont
        {
            get { return cellFont; }
            set { cellFont = value; Invalidate(); }
        }

        public Color RowHeaderForeColor
        {
            get { return rowHeaderForeColor; }
            set { rowHeaderForeColor = value; Invalidate(); }
        }

        public Color ForeColorAlternate
        {
            get { return foreColorAlternate; }
            set { foreColorAlternate = value; Invalidate(); }
        }

        /// <summary>
        /// Header cells take the column's header colour; data cells take one of the column's two
        /// cell colours and use the panel ForeColor when that colour is Color.Empty or no column
        /// exists at the index.
        /// </summary>
        private Color getCellForeColor(int col, int row)
        {
            if (row == 0)
                return getColumnHeaderForeColor(col);

            bool isAlternate = (rowCount % 2 == 1);
            var column = ((columns != null) && (col < columns.Count)) ? columns[col] : null;
            Color cellColor = (isAlternate ? (column != null ? column.CellForeColor : Color.Empty) : (column != null ? column.CellAlternateForeColor : Color.Empty));
            if (cellColor != Color.Empty)
                return cellColor;
            return ForeColor;
        }

        /// <summary>
        /// Fallback chain: the header row uses the column's HeaderFont or the control Font; column
        /// 0 of data rows uses rowHeaderFont as a row caption; other columns use the column's
        /// CellFont, then the panel cellFont, then Font.
        /// </summary>
        private Font getCellFont(int col, int row)
        {
            if (row == 0)
                return getColumnHeaderFont(col);
            if (col == 0)
                return rowHeaderFont ?? Font;
            return columns[col].CellFont ?? cellFont ?? Font;
        }
        /// <summary>
        /// Painted row 0 shows the header; painted row r reads key (col, r - 1) because the
        /// dictionary counts data rows from 0, so row 1, column 2 reads Point(2, 0).
        /// </summary>
        private string getCellText(int col, int row)
        {
            if (row == 0)
                return getColumnHeaderText(col);
            var cell = new Point(col, row - 1);
            if (!defaultCellContents.ContainsKey(cell))
                return "";
            return defaultCellContents[cell];
        }

        /// <summary>
        /// Header cells use the column's HeaderAlignment and data cells its CellAlignment;
        /// MiddleLeft is used when no column exists at that index.
        /// </summary>
        private ContentAlignment getCellAlignment(int col, int row)
        {
            if (row == 0)
                return getColumnHeaderAlignment(col);
            
            var column = (((columns != null) && (col < columns.Count)) ? columns[col] : null);
            if (column == null)
                return ContentAlignment.MiddleLeft;
            return column.CellAlignment;
        }

        /// <summary>
        /// Padding.Empty for an index past the defined columns; otherwise header or cell padding
        /// depending on whether this is row 0.
        /// </summary>
        private Padding getCellPadding(int col, int row)
        {
            var column = (((columns != null) && (col < columns.Count)) ? columns[col] : null);
            if (column == null)
                return Padding.Empty;
            if (row == 0)
                return column.HeaderPadding;
            return column.CellPadding;
        }
        /// <summary>
        /// Maps the nine ContentAlignment values to StringFormat horizontal (Alignment) and
        /// vertical (LineAlignment) settings, Near meaning left or top and Far right or bottom; any
        /// other value centres both ways. A new StringFormat is built on every call.
        /// </summary>
        private static StringFormat getStringFormat(ContentAlignment alignment)
        {
            StringFormat sf = new StringFormat(StringFormat.GenericDefault);
            switch (alignment)
            {
                case ContentAlignment.TopLeft:
                    sf.Alignment = StringAlignment.Near;
                    sf.LineAlignment = StringAlignment.Near;
                    break;
                case ContentAlignment.TopCenter:
                    sf.Alignment = StringAlignment.Center;
                    sf.LineAlignment = StringAlignment.Near;
                    break;
                case ContentAlignment.TopRight:
                    sf.Alignment = StringAlignment.Far;
                    sf.LineAlignment = StringAlignment.Near;
                    break;
                case ContentAlignment.MiddleLeft:
                    sf.Alignment = StringAlignment.Near;
                    sf.LineAlignment = StringAlignment.Center;
                    break;
                case ContentAlignment.MiddleCenter:
                    sf.Alignment = StringAlignment.Center;
                    sf.LineAlignment = StringAlignment.Center;
                    break;
                case ContentAlignment.MiddleRight:
                    sf.Alignment = StringAlignment.Far;
                    sf.LineAlignment = StringAlignment.Center;
                    break;
                case ContentAlignment.BottomLeft:
                    sf.Alignment = StringAlignment.Near;
                    sf.LineAlignment = StringAlignment.Far;
                    break;
                case ContentAlignment.BottomCenter:
                    sf.Alignment = StringAlignment.Center;
                    sf.LineAlignment = StringAlignment.Far;
                    break;
                case ContentAlignment.BottomRight:
                    sf.Alignment = StringAlignment.Far;
                    sf.LineAlignment = StringAlignment.Far;
                    break;
                default:
                    sf.Alignment = StringAlignment.Center;
                    sf.LineAlignment = StringAlignment.Center;
                    break;
            }
            return sf;
        }

        private Color getColumnHeaderForeColor(int col)
        {
            // Color.Empty means the column set no header colour, so the panel ForeColor is used.
            Color color = (((columns != null) && (col < columns.Count)) ? columns[col].HeaderForeColor : Color.Empty);
            return (color != Color.Empty) ? color : ForeColor;
        }
        private Font getColumnHeaderFont(int col)
        {
            Font font = (((columns != null) && (col < columns.Count)) ? columns[col].HeaderFont : null);
            return font ?? Font;
        }
        private string getColumnHeaderText(int col)
        {
            // A placeholder title is shown for an index past the defined columns.
            return (((columns == null) || (col >= columns.Count)) ? "Missing Column" : columns[col].HeaderText);
        }

        private ContentAlignment getColumnHeaderAlignment(int col)
        {
            return (((columns == null) || (col >= columns.Count)) ? ContentAlignment.MiddleLeft : columns[col].HeaderAlignment);
        }


        /// <summary>
        /// The multiline string editor lets the designer user type one table row per line.
        /// </summary>
        [Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor)) ]
        public string DefaultCellContents 
        {
            // Rebuilds the text from the dictionary: the line count is the highest row key plus
            // one, each line holds as many cells as its own highest column key plus one, gaps
            // become empty strings, and cells are joined with CellDelimiter. Example: (0,0)=a,
            // (1,0)=b, (0,1)=c yields a|b, a line break, then c.
            get
            {
                StringBuilder sb = new StringBuilder();
                int rows = defaultCellContents.Keys.Any() ? (defaultCellContents.Keys.Max(p => p.Y) + 1) : 0;
                for (int row = 0; row < rows; row++)
                {
                    string line = "";
                    int columns = defaultCellContents.Keys.Where(p => (p.Y == row)).Max(p => p.X) + 1;		// Assumes a valid (row; column) entry
                    for (int col = 0; col < columns; col++)
                    {
                        var point = new Point(col, row);
                        string value = defaultCellContents.ContainsKey(point) ? defaultCellContents[point] : "";
                        line += string.Format("{0}{1}", value, ((col == (columns - 1)) ? "" : CellDelimiter));
                    }
                    // No line break follows the last line, so parsing the result back does not add
                    // an empty trailing row.
                    if (row == rows - 1)
                        sb.Append(line);
                    else
                        sb.AppendLine(line);
                }
                return sb.ToString();
            }
            // Replaces all cells: the text is split on CRLF into rows and each row on
            // CellDelimiter into columns, every piece, empty ones included, is stored under
            // (column, row), and the stored row count becomes the number of lines. Null or empty
            // text clears the cells but leaves the row count unchanged. Example: a|b CRLF c stores
            // three cells and sets rowCount to 2.
            set	
            {				
                defaultCellContents = new Dictionary<Point, string>();

                if (!string.IsNullOrEmpty(value))
                {
                    string[] lines = value.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                    if (lines != null)
                    {
                        for (int row = 0; row < lines.Length; row++)
                        {
                            string[] cells = lines[row].Split(new string[] { CellDelimiter }, StringSplitOptions.None);
                            if (cells != null)
                            {
                                for (int col = 0; col < cells.Length; col++)
                                {
                                    defaultCellContents[new Point(col, row)] = cells[col];
                                }
                            }
                        }
                        rowCount = lines.Length;
                    }
                }
                Invalidate();
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised on every mouse press, with a null cell when the press falls outside the area
        /// getColumnAndRowAtLocation accepts.
        /// </summary>
        public event EventHandler<TableDisplayPanelMouseEventArgs> OnCellMouseDown;

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // The base call runs first, so ordinary MouseDown handlers see the press before the
            // cell event.
            base.OnMouseDown(e);
            Point? cell = getColumnAndRowAtLocation(e.X, e.Y);
            if (OnCellMouseDown != null)
                OnCellMouseDown(this, new TableDisplayPanelMouseEventArgs(cell));
        }
        /// <summary>
        /// The point is checked against the panel width and the table height through
        /// MathUtils.IsInRange; inside that area Y becomes the data row index, so a press in the
        /// header row gives -1.
        /// </summary>
        private Point? getColumnAndRowAtLocation(int x, int y)
        {
            if (MathUtils.IsInRange(x, 0, Width) && (MathUtils.IsInRange(y, 0, rowHeight * (rowCount + 1))))
                return new Point(0, y / rowHeight - 1);
            return null;
        }
        #endregion
    
        #endregion
    }

    /// <summary>
    /// Typed wrapper over CollectionBase that casts each stored item to TableDisplayColumn; the
    /// Editor attribute links it to the collection editor below.
    /// </summary>
    [Serializable]
    [Editor(typeof(TableDisplayColumnCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public class TableDisplayColumnCollection : CollectionBase
    {
        #region Public interface

        public TableDisplayColumnCollection()
            : base()
        {
        }

        public TableDisplayColumn this[int index]
        {
            get
            {
                return (TableDisplayColumn)List[index];
            }
            set
            {
                List[index] = value;
            }
        }
        public void Add(TableDisplayColumn column)
        {
            List.Add(column);
        }
        public void AddRange(TableDisplayColumn[] columns)
        {
            foreach (TableDisplayColumn c in columns)
                List.Add(c);
        }

        /// <summary>
        /// Builds a new list on every access, so adding to or removing from the result does not
        /// change this collection.
        /// </summary>
        public List<TableDisplayColumn> Items
        {
            get { return new List<TableDisplayColumn>(List.Cast<TableDisplayColumn>()); }
        }
        #endregion
    }

    /// <summary>
    /// Helper class to display a modal collection dialog on the TableDisplayPanel control
    /// </summary>
    internal class TableDisplayColumnCollectionEditor : CollectionEditor
    {
        public TableDisplayColumnCollectionEditor(Type type)
            : base(type)
        {
        }

        /// <summary>
        /// Limits the editor's Add button to creating plain TableDisplayColumn items.
        /// </summary>
        protected override Type[] CreateNewItemTypes()
        {
            return new Type[] { typeof(TableDisplayColumn) };
        }
    }
}

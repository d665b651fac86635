/*
 * Carries the cell reported by TableDisplayPanel.OnCellMouseDown, or null when the press was
 * outside the table.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace R3.Avalanche.Controls
{
    public class TableDisplayPanelMouseEventArgs : EventArgs
    {
        #region Public interface

        public Point? Cell { get; set; }

        public TableDisplayPanelMouseEventArgs(Point? cell)
        {
            Cell = cell;
        }

        #endregion
    }
}

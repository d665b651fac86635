/*
 * Shows a list of items laid out left to right and scrolled horizontally. recalculateItemSize
 * measures each item into itemWidths whenever the list changes, and OnPaint walks those widths
 * from the current scroll offset to raise OnDrawItem for each item and size the bottom scroll bar.
 * The scroll position lives in currentScrollTopLeft.X, which is zero or negative. setScrollOffset
 * clamps it to the scrollable range and mirrors it into the scroll bar as a fraction, and scroll
 * bar moves come back through handleScrollBarsChanged. BeginUpdate and EndUpdate record the
 * leftmost visible item so it can be put back at the same x after the list is rebuilt.
 */
using R3.Avalanche.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace R3.Avalanche.Controls
{
    [DesignerCategory(category: "code")]
    public class SmoothListBoxHorizontal : SmoothListBoxBase
    {
        /// <summary>
        /// The scroll bar starts hidden at value 0. updateScrollBar, called from OnPaint, shows it
        /// once the items are wider than the client area.
        /// </summary>
        public SmoothListBoxHorizontal()
        {
            hScrollBar = new ProportionScrollBar();
            hScrollBar.Dock = DockStyle.Bottom;
            hScrollBar.Height = 20;
            hScrollBar.Parent = this;
            hScrollBar.ValueChanged += handleScrollBarsChanged;
            hScrollBar.Orientation = Orientation.Horizontal;
            hScrollBar.Value = 0.0;
            hScrollBar.Visible = false;
            // Every list change re-measures the items and repaints. This handler is detached in
            // Dispose.
            items.ListChanged += handleListChanged;
        }

        private void handleListChanged(object sender, ListChangedEventArgs e)
        {
            recalculateItemSize();
            Invalidate();
        }

        /// <summary>
        /// Needs a window handle to get a Graphics, so before the handle exists it returns and
        /// leaves itemWidths stale or empty. Outside OwnerDrawVariable mode each item gets
        /// itemWidth (40), so 3 items give widths [40,40,40] and a total of 120.
        /// </summary>
        protected override void recalculateItemSize()
        {
            if (!IsHandleCreated)
                return;
            Graphics graphics = Graphics.FromHwnd(Handle);
            totalItemsWidth = 0;
            itemWidths.Clear();
            for (int index = 0; index < items.Count; ++index)
            {
                MeasureItemEventArgs e = new MeasureItemEventArgs(graphics, index);
                e.ItemWidth = itemWidth;
                // The height excludes the scroll bar only while it is visible.
                e.ItemHeight = ClientRectangle.Height - (hScrollBar.Visible ? hScrollBar.Height : 0);
                if (DrawMode == DrawMode.OwnerDrawVariable)
                    OnMeasureItem(e);
                itemWidths.Add(e.ItemWidth);
                totalItemsWidth += e.ItemWidth;
            }
            graphics.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            // The wheel hook is global, so it is removed here as well, in case the control is
            // disposed while the pointer is still over it.
            HookManager.MouseWheel -= handleMouseWheel;
            items.ListChanged -= handleListChanged;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Re-derives totalItemsWidth while drawing and adds Margin.Right, so after a paint the
        /// total is larger than the one recalculateItemSize produced by that margin.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
            Graphics graphics = pe.Graphics;
            Rectangle bounds = new Rectangle();
            int x = currentScrollTopLeft.X;
            totalItemsWidth = 0;
            leftMostItem = -1;
            graphics.Clear(BackColor);
            for (int index = 0; index < items.Count; ++index)
            {
                bounds.Location = new Point(x, 0);
                bounds.Size = new Size(itemWidths[index], ClientRectangle.Height - (hScrollBar.Visible ? hScrollBar.Height : 0));
                // leftMostItem is the first item whose left edge lies in [0, Width). With offset
                // -50 and widths of 40, items start at -50, -10 and 30, so it becomes 2, and the
                // partly visible item 1 does not count.
                if (leftMostItem == -1 && x >= 0 && x < Width)
                    leftMostItem = index;
                DrawItemState itemState = selectedItemIndices.Contains(index) ? DrawItemState.Selected : DrawItemState.Default;
                DrawItemEventArgs e = new DrawItemEventArgs(graphics, Font, bounds, index, itemState, ForeColor, BackColor);
                OnDrawItem(e);
                x += itemWidths[index];
                totalItemsWidth += itemWidths[index];
            }
            totalItemsWidth += Margin.Right;
            // The slider proportion is visible width over content width, so 200 / 400 gives 0.5.
            // It is clipped to 1 when everything fits.
            hScrollBar.SliderProportion = MathUtils.ClipToRange(ClientRectangle.Width / (double)totalItemsWidth, 0.0, 1.0);
            // The small and large steps are 20 and 50 pixels, expressed as fractions of the
            // scrollable range. A range of 200 gives 0.1 and 0.25.
            hScrollBar.SmallStep = 20f / getMaximumScrollOffset();
            hScrollBar.LargeStep = 50f / getMaximumScrollOffset();
            updateScrollBar();
            if (borderStyle != BorderStyle.None)
                graphics.DrawRectangle(BORDER_PEN, 0, 0, Width - 1, Height - 1);
            if (!Focused)
                return;
            // The focus frame is inset by one pixel and stops above the scroll bar when the bar is
            // shown.
            graphics.DrawRectangle(FOCUS_PEN, 1, 1, Width - 1, Height - (hScrollBar.Visible ? hScrollBar.Height : 0) - 2);
        }

        /// <summary>
        /// Re-measures first, then returns if index is past the end or the widths are unmeasured
        /// because there is no handle yet. Otherwise it scrolls by the least amount that leaves a
        /// 4-pixel gap. Example with widths of 40, Width 100, offset 0 and index 3: the item spans
        /// 120 to 160, 164 &gt; 100, so the offset becomes -64.
        /// </summary>
        protected override void ensureItemVisible(int index)
        {
            recalculateItemSize();
            if (index > items.Count - 1 || itemWidths.Count != items.Count)
                return;
            int itemStart = 0;
            if (items.Count > 0 && index < Items.Count && index >= 0)
            {
                itemStart = 0;
                for (int index1 = 0; index1 < index; ++index1)
                    itemStart += itemWidths[index1];
            }
            int itemEnd = itemStart + itemWidths[index];
            if (itemStart - 4 < -currentScrollTopLeft.X)
                setScrollOffset(-(itemStart - 4));
            else if (itemEnd + 4 > -currentScrollTopLeft.X + Width)
                setScrollOffset(-(itemEnd + 4 - Width));
            Invalidate();
        }

        /// <summary>
        /// Scrolls so the item's left edge sits at the control's left edge, as far as the range
        /// allows. It uses the current widths without re-measuring. Example: start 120 with a
        /// maximum offset of 200 gives proportion 0.6 and offset -120. Items near the end clip to
        /// proportion 1, the last position.
        /// </summary>
        private void ensureItemLeftMost(int index)
        {
            if (index > items.Count - 1)
                return;
            double itemStart = 0.0;
            if (items.Count > 0 && index < Items.Count && index >= 0)
            {
                itemStart = 0.0;
                for (int index1 = 0; index1 < index; ++index1)
                    itemStart += itemWidths[index1];
            }
            double proportion = MathUtils.ClipToRange(itemStart / getMaximumScrollOffset(), 0.0, 1.0);
            setScrollOffset(new int?((int)(proportion * -getMaximumScrollOffset())));
            Invalidate();
        }

        /// <summary>
        /// A null x does nothing. Otherwise the offset is clamped to [-max, 0] and the scroll bar
        /// gets -x / max, or 0 when nothing can scroll.
        /// </summary>
        private void setScrollOffset(int? x)
        {
            bool scrolled = false;
            if (x.HasValue)
            {
                double maximumScrollOffset = getMaximumScrollOffset();
                currentScrollTopLeft.X = MathUtils.ClipToRange(x.Value, -(int)maximumScrollOffset, 0);
                double d = MathUtils.ClipToRange((double)-x.Value, 0.0, maximumScrollOffset);
                double fraction = maximumScrollOffset == 0.0 ? 0.0 : d / maximumScrollOffset;
                // The scroll bar is only written when its value differs. When the bar itself
                // triggered this call through handleScrollBarsChanged, its value is not assigned
                // again.
                if (hScrollBar.Value != fraction)
                    hScrollBar.Value = fraction;
                scrolled = true;
            }
            if (!scrolled)
                return;
            Invalidate();
        }

        /// <summary>
        /// Showing or hiding the bar changes the item height, so a change in visibility requests
        /// another paint.
        /// </summary>
        private void updateScrollBar()
        {
            bool visible = hScrollBar.Visible;
            hScrollBar.Visible = totalItemsWidth > ClientSize.Width;
            if (hScrollBar.Visible == visible)
                return;
            Invalidate();
        }

        private int getMaximumScrollOffset()
        {
            // Content width minus client width, never below 0. Content of 400 in a client of 200
            // gives 200.
            return Math.Max(0, totalItemsWidth - ClientSize.Width);
        }

        public Point CurrentScrollTopLeft
        {
            get
            {
                return currentScrollTopLeft;
            }
            // Sets the offset directly, with no clamping and no scroll bar update, unlike
            // setScrollOffset.
            set
            {
                currentScrollTopLeft = value;
                Invalidate();
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            // The global wheel hook is subscribed only while the pointer is over the control and
            // dropped in OnMouseLeave.
            HookManager.MouseWheel += handleMouseWheel;
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            HookManager.MouseWheel -= handleMouseWheel;
        }

        private void handleMouseWheel(object sender, MouseEventArgs e)
        {
            if (!Visible)
                return;
            // One wheel notch of 120 moves the content by 20 pixels. A positive delta moves the
            // offset toward 0, which shows items further left.
            setScrollOffset(new int?(currentScrollTopLeft.X + e.Delta / 6));
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Takes focus on any click, even when user selection is disabled.
            Focus();
            if (!allowSelectionByUser || e.Button != MouseButtons.Left)
                return;
            int itemIndex = ItemHitTest(e.X, e.Y);
            if (itemIndex < 0)
                return;
            // Requires exactly Control, so Ctrl+Shift takes the plain-click branch. Ctrl+click
            // toggles an item in or out of the selection.
            if (ModifierKeys == Keys.Control && allowMultiSelect)
            {
                if (selectedItemIndices.Contains(itemIndex))
                    RemoveSelectedItem(itemIndex);
                else
                    setItemSelected(itemIndex, false, true);
            }
            else
            {
                // A plain click on the item that is already the only selection changes nothing and
                // skips the repaint.
                if (selectedItemIndices.Contains(itemIndex) && selectedItemIndices.Count == 1)
                    return;
                setItemSelected(itemIndex, true, true);
            }
            Invalidate();
        }

        /// <summary>
        /// Returns the item's centre x in client coordinates, or -1 when index is out of range or
        /// the centre is off-screen. Offset -50 with widths of 40 puts item 2 at 30, so its
        /// midpoint is 50.
        /// </summary>
        public int GetItemMidPoint(int index)
        {
            if (index < 0 || index >= items.Count)
                return -1;
            int position = currentScrollTopLeft.X;
            for (int index1 = 0; index1 < index; ++index1)
                position += itemWidths[index1];
            int midPoint = position + itemWidths[index] / 2;
            if (midPoint < 0 || midPoint > Width)
                return -1;
            return midPoint;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (!allowSelectionByUser)
                return;
            // Left and Right move by one. Prior and Next jump 10, clamped to the list, and only
            // when something is selected. End sets items.Count - 1, which is -1 for an empty list.
            switch (e.KeyCode)
            {
                case Keys.Right:
                    if (SelectedIndex < Items.Count - 1)
                        ++SelectedIndex;
                    break;
                case Keys.Left:
                    if (SelectedIndex > 0)
                        --SelectedIndex;
                    break;
                case Keys.Prior:
                    if (SelectedIndex != -1)
                        SelectedIndex = Math.Max(0, SelectedIndex - 10);
                    break;
                case Keys.Next:
                    if (SelectedIndex != -1)
                        SelectedIndex = Math.Min(items.Count - 1, SelectedIndex + 10);
                    break;
                case Keys.End:
                    SelectedIndex = items.Count - 1;
                    break;
                case Keys.Home:
                    SelectedIndex = 0;
                    break;
            }
        }

        /// <summary>
        /// Uses only X and returns the first item whose right edge lies beyond X, or -1 past the
        /// last item. With offset -50 and widths of 40, X = 5 passes item 0 (ending at -10) and
        /// lands on item 1 (ending at 30).
        /// </summary>
        private int ItemHitTest(int X, int Y)
        {
            int position = currentScrollTopLeft.X;
            for (int index = 0; index < itemWidths.Count; ++index)
            {
                position += itemWidths[index];
                if (X < position)
                    return index;
            }
            return -1;
        }

        public int IndexFromPoint(int x, int y)
        {
            return ItemHitTest(x, y);
        }

        /// <summary>
        /// Get and set whether the user may select items
        /// </summary>
        [DefaultValue(true)]
        public bool AllowSelectionByUser
        {
            get
            {
                return allowSelectionByUser;
            }
            set
            {
                allowSelectionByUser = value;
            }
        }

        /// <summary>
        /// The getter reports the leftmost item found by the last paint, or -1. The setter scrolls
        /// through ensureItemLeftMost.
        /// </summary>
        public int LeftIndex
        {
            get
            {
                return leftMostItem;
            }
            set
            {
                ensureItemLeftMost(value);
            }
        }

        /// <summary>
        /// Resets the size to 40 wide and to the full height minus the scroll bar height, even when
        /// the bar is hidden. In OwnerDrawVariable mode it then passes the args on to
        /// fireOnMeasureItem.
        /// </summary>
        protected virtual void OnMeasureItem(MeasureItemEventArgs e)
        {
            e.ItemWidth = 40;
            e.ItemHeight = ClientRectangle.Height - hScrollBar.Height;
            if (DrawMode != DrawMode.OwnerDrawVariable)
                return;
            fireOnMeasureItem(e);
        }

        private void handleScrollBarsChanged(object sender, EventArgs e)
        {
            // Turns the bar's fraction into a pixel offset. With 0.5 and a range of 200 the offset
            // is -100.
            setScrollOffset(new int?(-(int)(hScrollBar.Value * getMaximumScrollOffset())));
        }

        /// <summary>
        /// Finds the first item whose left edge is at or right of 0 and records it with its x, plus
        /// the raw offset, for EndUpdate to restore.
        /// </summary>
        public override void BeginUpdate()
        {
            base.BeginUpdate();
            leftItemBeforeUpdate = null;
            leftItemOffsetBeforeUpdate = 0;
            int itemX = currentScrollTopLeft.X;
            if (items.Count > 0)
            {
                for (int index = 0; index < Items.Count; ++index)
                {
                    if (itemX >= 0)
                    {
                        leftItemBeforeUpdate = Items[index];
                        leftItemOffsetBeforeUpdate = itemX;
                        Console.WriteLine("Topmost item is: " + leftItemBeforeUpdate);
                        break;
                    }
                    itemX += itemWidths[index];
                }
            }
            scrollOffsetBeforeUpdate = currentScrollTopLeft.X;
        }

        /// <summary>
        /// Re-measures, then looks the remembered item up by Equals. delta is the width before it
        /// minus its old x, so it lands at the same x: old x 10 with 160 pixels now in front gives
        /// delta 150 and offset -150. If no item was recorded or it is gone, the old offset is
        /// restored, clamped to the new range.
        /// </summary>
        public override void EndUpdate()
        {
            try
            {
                recalculateItemSize();
                if (leftItemBeforeUpdate != null)
                {
                    int delta = 0;
                    bool found = false;
                    for (int index = 0; index < Items.Count; ++index)
                    {
                        if (Items[index].Equals(leftItemBeforeUpdate))
                        {
                            found = true;
                            delta -= leftItemOffsetBeforeUpdate;
                            break;
                        }
                        delta += itemWidths[index];
                    }
                    if (found)
                    {
                        setScrollOffset(-delta);
                        return;
                    }
                }
                setScrollOffset(MathUtils.ClipToRange(scrollOffsetBeforeUpdate, -getMaximumScrollOffset(), 0));
            }
            catch (Exception)
            {
                // A failure breaks into the debugger and is rethrown. The finally block calls
                // base.EndUpdate on every path, including the early return.
                Devel.DebuggerBreak();
                throw;
            }
            finally
            {
                base.EndUpdate();
            }
        }

        public void ScrollBy(int delta)
        {
            // A positive delta moves the content right. The result is clamped by setScrollOffset.
            int x = currentScrollTopLeft.X + delta;
            setScrollOffset(x);
        }

        private readonly Pen BORDER_PEN = new Pen(Color.FromArgb(161, 189, 207));
        private readonly Pen FOCUS_PEN = new Pen(Color.FromArgb(206, 228, 242), 1f);
        /// <summary>
        /// Holds one width per item in list order, and is only in step with items after
        /// recalculateItemSize has run with a handle.
        /// </summary>
        private readonly List<int> itemWidths = new List<int>();
        private bool allowMultiSelect;
        private bool allowSelectionByUser = true;
        private int totalItemsWidth;
        /// <summary>
        /// Set to -1 until a paint finds an item starting inside the visible area.
        /// </summary>
        private int leftMostItem = -1;
        private int itemWidth = 40;
        private ProportionScrollBar hScrollBar;
        /// <summary>
        /// Only X is used. It stays in [-max, 0] when set through setScrollOffset.
        /// </summary>
        private Point currentScrollTopLeft;
        /// <summary>
        /// A snapshot taken by BeginUpdate and consumed by EndUpdate.
        /// </summary>
        private object leftItemBeforeUpdate;
        private int leftItemOffsetBeforeUpdate;
        private int scrollOffsetBeforeUpdate;
    }
}

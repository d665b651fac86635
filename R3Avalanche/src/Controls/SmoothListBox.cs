/*
 * Draws a vertically scrolling list by painting every item itself, shifted by a scroll offset that
 * is zero or negative, with a proportional scroll bar on the right. The bar shows when the items
 * overflow or when it is forced on. Item heights are measured into a list that runs parallel to
 * the items. Each paint adds them up again, sizes the bar from the total, and paints once more if
 * the total changed. Scrolling from the bar, the mouse wheel, selection, TopIndex, ScrollBy and
 * EndUpdate all goes through setScrollOffset, which clips the offset and keeps the bar in step.
 * BeginUpdate records the item at the top of the view, and EndUpdate puts that item back at the
 * same height.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Controls
{
    [DesignerCategory("code")]
    public class SmoothListBox : SmoothListBoxBase
    {
        #region constructor
        /// <summary>
        /// The scroll bar starts hidden at value 0, and updateScrollBar decides on each paint
        /// whether it shows. Its ValueChanged handler turns the bar's 0-to-1 value back into a
        /// pixel offset.
        /// </summary>
        public SmoothListBox()
        {
            this.vScrollBar = new ProportionScrollBar();
            this.vScrollBar.BackColor = Color.FromArgb(73, 82, 117);
            this.vScrollBar.BackColorLight = Color.FromArgb(131, 133, 171);
            this.vScrollBar.Dock = DockStyle.Right;
            this.vScrollBar.Width = 20;
            this.vScrollBar.Parent = this;
            this.vScrollBar.ValueChanged += this.handleScrollBarsChanged;
            this.vScrollBar.Orientation = Orientation.Vertical;
            this.vScrollBar.ShowScrollButtons = true;
            this.vScrollBar.ButtonsSkin = ControlUtils.DefaultButtonSkin;
            this.vScrollBar.Value = 0;
            this.vScrollBar.Visible = false;
        }
        #endregion

        #region private fields
        private bool scrollAlwaysVisible;
        /// <summary>
        /// Holds the sum of itemHeights. After a paint it also includes Margin.Bottom, and that
        /// padded total is what getMaximumScrollOffset and the scroll bar work from.
        /// </summary>
        private int totalItemsHeight;
        private ProportionScrollBar vScrollBar;
        /// <summary>
        /// Holds the measured height of each item, by index. It is rebuilt by recalculateItemSize
        /// and can hold fewer entries than items until the next measure.
        /// </summary>
        readonly List<int> itemHeights = new List<int>();
        /// <summary>
        /// Reset to -1 by each paint, which then sets it to the first item whose top lies inside the
        /// control.
        /// </summary>
        private int topMostItem = -1;
        /// <summary>
        /// Sets the row height for every item outside OwnerDrawVariable mode, and the starting
        /// height handed to MeasureItem handlers inside it.
        /// </summary>
        private int itemHeight = 16;
        /// <summary>
        /// Its Y is the pixel position of the first item's top. setScrollOffset keeps it between
        /// minus getMaximumScrollOffset and 0, so -40 means the list has scrolled 40 pixels up.
        /// </summary>
        private Point currentScrollTopLeft;
        /// <summary>
        /// These three values are captured by BeginUpdate and read back by EndUpdate to restore the
        /// view.
        /// </summary>
        private object topItemBeforeUpdate;
        private int topItemOffsetBeforeUpdate;
        private int scrollOffsetBeforeUpdate;
        #endregion

        #region public fields & properties

        readonly Pen BORDER_PEN = new Pen(Color.FromArgb(101, 144, 218));
        Color focusRectangleColor = Color.FromArgb(206, 228, 242);
        public Color FocusRectangleColor
        {
            get { return focusRectangleColor; }
            set { focusRectangleColor = value; Invalidate(); }
        }

        /// <summary>
        /// Assigning here only repaints. Unlike setScrollOffset, it does not clip the value or move
        /// the scroll bar.
        /// </summary>
        public Point CurrentScrollTopLeft
        {
            get { return currentScrollTopLeft; }
            set { currentScrollTopLeft = value; Invalidate(); }
        }


        #endregion

        #region protected methods
        /// <summary>
        /// Needs a window handle for the measuring Graphics, so before the handle exists the
        /// heights stay as they are. OnPaint runs this again whenever fewer heights than items are
        /// stored.
        /// </summary>
        protected override void recalculateItemSize()
        {
            if (!this.IsHandleCreated)
                return;

            var graphics = Graphics.FromHwnd(this.Handle);
            totalItemsHeight = 0;
            this.itemHeights.Clear();

            for (int i = 0; i < this.items.Count; i++)
            {
                var itemArgs = new MeasureItemEventArgs(graphics, i);

                itemArgs.ItemWidth = this.ClientRectangle.Width - (this.vScrollBar.Visible ? this.vScrollBar.Width : 0);
                itemArgs.ItemHeight = this.itemHeight;

                // In OwnerDrawVariable mode, OnMeasureItem resets the width to the client width
                // minus the bar width, whether the bar is visible or not. MeasureItem handlers
                // then set the height. In any other mode every item keeps itemHeight.
                if (this.DrawMode == DrawMode.OwnerDrawVariable)
                {
                    this.OnMeasureItem(itemArgs);
                }

                this.itemHeights.Add(itemArgs.ItemHeight);

                this.totalItemsHeight += itemArgs.ItemHeight;
            }
            graphics.Dispose();
        }
        /// <summary>
        /// In the designer it returns before base.Dispose. Otherwise it detaches the wheel handler,
        /// which OnMouseEnter may have left attached.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (Devel.IsDesignerRuntime())
                return;

            HookManager.MouseWheel -= handleMouseWheel;

            base.Dispose(disposing);
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);

            // Heights are measured again here only when items outnumber them, so a changed
            // ItemHeight waits for the next full measure.
            if (this.itemHeights.Count < this.items.Count)
                this.recalculateItemSize();


            var graphics = pe.Graphics;
            var itemBounds = new Rectangle();

            var scrollY = currentScrollTopLeft.Y;
            this.topMostItem = -1;
            var prevTotalItemHeight = this.totalItemsHeight;
            this.totalItemsHeight = 0;
            graphics.Clear(this.BackColor);
            graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Default;
            for (int i = 0; i < this.items.Count; i++)
            {
                // Every item is drawn, including those above or below the view. Each one starts
                // where the previous one ended, beginning at the scroll offset.
                itemBounds.Location = new Point(0, scrollY);
                itemBounds.Size = new Size(ClientRectangle.Width - (this.vScrollBar.Visible ? this.vScrollBar.Width : 0), this.itemHeights[i]);

                // Picks the first item whose top edge lies in the range 0 to Height.
                if (this.topMostItem == -1 && scrollY >= 0 && scrollY < this.Height)
                {
                    this.topMostItem = i;
                }

                var state = selectedItemIndices.Contains(i) ? DrawItemState.Selected : DrawItemState.Default;
                var drawItemArgs = new DrawItemEventArgs(
                    graphics,
                    this.Font,
                    itemBounds,
                    i,
                    state,
                    ForeColor,
                    BackColor);

                this.OnDrawItem(drawItemArgs);
                scrollY += this.itemHeights[i];
                this.totalItemsHeight += this.itemHeights[i];
            }
            // The bottom margin is added as empty scroll space after the last item.
            this.totalItemsHeight += this.Margin.Bottom;
            // With a client height of 100 and a total of 400, the slider fills a quarter of the
            // track. A total shorter than the client area clips the proportion to 1.
            this.vScrollBar.SliderProportion = ((double)this.ClientRectangle.Height/(double)this.totalItemsHeight).ClipToRange(0, 1);
            // The steps are fractions of the maximum offset that equal 20 and 50 pixels. For
            // example, with a maximum of 200 the small step is 0.1.
            this.vScrollBar.SmallStep = 20*1.0f/this.getMaximumScrollOffset();
            this.vScrollBar.LargeStep = 50*1.0f/this.getMaximumScrollOffset();
            this.updateScrollBar();

            graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.None;

            if (this.borderStyle != BorderStyle.None)
            {
                graphics.DrawRectangle(BORDER_PEN, 0, 0, this.Width, this.Height);
            }

            if (this.Focused)
            {
                // With a border, the focus rectangle is inset by one pixel. It always stops left
                // of the visible scroll bar.
                var margin = this.borderStyle == BorderStyle.None ? Padding.Empty : new Padding(1);
                var focusedPen = new Pen(focusRectangleColor, 1f);
                graphics.DrawRectangle(
                    focusedPen, 
                    margin.Left, 
                    margin.Top, 
                    Width - (this.vScrollBar.Visible ? this.vScrollBar.Width : 0) - margin.Right - 1, 
                    Height - margin.Bottom - 1);
            }

            // Suppose measuring left the total at 100 and this pass adds a 3-pixel bottom margin,
            // making 103. The totals differ, so the method paints again; that pass starts and ends
            // at 103 and stops there.
            if (prevTotalItemHeight != this.totalItemsHeight)
            {
                OnPaint(pe);
            }
        }

        /// <summary>
        /// Scrolls just enough to show the item with a 4-pixel gap. It scrolls up when the item's
        /// top is above the view and down when its bottom is below the view.
        /// </summary>
        protected override void ensureItemVisible(int index)
        {
            // Returns at once when the heights are not ready. The helper has then already queued a
            // later retry.
            if (!this.ensureItemHeightsCreated(index))
                return;
            

            this.recalculateItemSize();
            if (index > this.items.Count - 1)
            {
                return;
            }

            int top = 0;

            if (this.items.Count > 0 && index < this.Items.Count && index >= 0)
            {
                top = 0;
                for (int i = 0; i < index; i++)
                {
                    top += this.itemHeights[i];
                }
            }
            // With 20-pixel rows, index 5 gives a top of 100 and a bottom of 120. At offset 0 and
            // Height 80, 124 exceeds 80, so the offset becomes -(124 - 80) = -44.
            int bottom = top + this.itemHeights[index];

            if (top - 4 < -currentScrollTopLeft.Y)
            {
                this.setScrollOffset(-(top - 4));
            }
            else if (bottom + 4 > -currentScrollTopLeft.Y + this.Height)
            {
                this.setScrollOffset(-(bottom + 4 - this.Height));
            }

            this.Invalidate();
        }

        /// <summary>
        /// Returns false when the control is not created, or when fewer heights than the target are
        /// stored. In the second case it forces a synchronous paint so that OnPaint measures, then
        /// requests ensureItemVisible with the target again through GuiThreadInvoker.CallSafely.
        /// </summary>
        private bool ensureItemHeightsCreated(int targetItemHeightCount)
        {
            if (!this.Created)
                return false;

            if (this.itemHeights.Count < targetItemHeightCount)
            {
                this.Refresh();
                GuiThreadInvoker.CallSafely(this, () => this.ensureItemVisible(targetItemHeightCount));
                return false;
            }
            return true;
        }

        private void ensureItemTopMost(int index)
        {
            // Waits until every item has a height. Asking for ensureItemVisible at index
            // items.Count only re-measures, because that index is past the end.
            if (!this.ensureItemHeightsCreated(this.items.Count))
            {
                if (this.Created)
                    GuiThreadInvoker.CallSafely(this, () => this.ensureItemTopMost(index));
                return;
            }

            if (index > this.items.Count - 1)
            {
                return;
            }

            double top = 0;

            if (this.items.Count > 0 && index < this.Items.Count && index >= 0)
            {
                top = 0;
                for (int i = 0; i < index; i++)
                {
                    top += this.itemHeights[i];
                }
            }

            // Take 20-pixel rows, a total of 200 and a client height of 80, so the maximum is 120.
            // Index 3 has a top of 60, giving 0.5 and an offset of -60. Index 8 has a top of 160,
            // which clips to 1 and an offset of -120.
            var max = this.getMaximumScrollOffset();
            double topCoordinateHeight = ((double)top/max).ClipToRange(0, 1);
            this.setScrollOffset((int) (topCoordinateHeight*-getMaximumScrollOffset()));

            this.Invalidate();
        }
        #endregion

        #region scrollBars

        /// <summary>
        /// Gives how far the content can scroll. A total of 300 in a 100-pixel client allows 200,
        /// and a total of 80 allows 0.
        /// </summary>
        int getMaximumScrollOffset()
        {
            return Math.Max(0, this.totalItemsHeight - this.ClientSize.Height);
        }

        /// <summary>
        /// A null value changes nothing. Otherwise the offset is clipped, the bar is set to the
        /// matching fraction, and the control repaints.
        /// </summary>
        void setScrollOffset(int? y)
        {
            var changedScroll = false;

            if (y.HasValue)
            {
                double maxScrollY = this.getMaximumScrollOffset();
                this.currentScrollTopLeft.Y = y.Value.ClipToRange(-(int)maxScrollY, 0);
                
                // With a maximum of 120, y = -60 gives a bar value of 0.5. A y of 30 clips both
                // the offset and the bar value to 0.
                var sliderValue = ((double)(-y.Value)).ClipToRange(0, maxScrollY);
                var sliderProportion = maxScrollY == 0 ? 0 : sliderValue/maxScrollY;
                // The comparison stops a write-back from the ValueChanged handler, which calls
                // this method again, from reassigning the same value.
                if (vScrollBar.Value != sliderProportion)
                {
                    this.vScrollBar.Value = sliderProportion;
                }
                changedScroll = true;
            }

            if (changedScroll)
            {
                this.Invalidate();
            }
        }

        /// <summary>
        /// Repaints when the bar's visibility flips, because item widths and the focus rectangle
        /// depend on it.
        /// </summary>
        void updateScrollBar()
        {
            var prev = this.vScrollBar.Visible;

            var requiredForScroll = this.totalItemsHeight > ClientSize.Height;
            this.vScrollBar.Visible = this.scrollAlwaysVisible || requiredForScroll;

            if (this.vScrollBar.Visible != prev)
            {
                this.Invalidate();
            }
        }

        public bool ScrollAlwaysVisible
        {
            get { return scrollAlwaysVisible; }
            set
            {
                scrollAlwaysVisible = value;
                this.updateScrollBar();
            }
        }

        /// <summary>
        /// Overwrites whatever width and height the caller put in the arguments before MeasureItem
        /// handlers see them.
        /// </summary>
        protected virtual void OnMeasureItem(MeasureItemEventArgs e)
        {
            e.ItemWidth = ClientRectangle.Width - this.vScrollBar.Width;
            e.ItemHeight = this.itemHeight;

            if (this.DrawMode == DrawMode.OwnerDrawVariable)
            {
                fireOnMeasureItem(e);
            }
        }

        private void handleScrollBarsChanged(object sender, EventArgs e)
        {
            // The bar value is a fraction of the maximum offset. For example, 0.5 with a maximum
            // of 121 gives 60.5, which truncates to an offset of -60.
            this.setScrollOffset(-(int)(this.vScrollBar.Value * getMaximumScrollOffset()));
        }
        #endregion

        #region properties
        /// <summary>
        /// Setting this neither repaints nor re-measures. It takes effect at the next
        /// recalculateItemSize, such as after a resize, a list change, focus or EndUpdate.
        /// </summary>
        public int ItemHeight
        {
            get { return itemHeight; }
            set { itemHeight = value; }
        }
        #endregion

        #region mouse handling
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            // The wheel handler is attached only while the pointer is over the control, so only
            // the list under the pointer scrolls.
            HookManager.MouseWheel += handleMouseWheel;
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            HookManager.MouseWheel -= handleMouseWheel;
        }

        void handleMouseWheel(object sender, MouseEventArgs e)
        {
            // One standard wheel notch of 120 moves the view 20 pixels. A positive delta moves the
            // offset toward 0, showing earlier items.
            if(this.Visible)
                this.setScrollOffset(this.currentScrollTopLeft.Y + e.Delta / 6);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            this.Focus();

            if (e.Button != System.Windows.Forms.MouseButtons.Left)
                return;

            var itemIndex = ItemHitTest(e.X, e.Y);
            if (itemIndex < 0)
                return;

            bool modeIsExtended = this.selectionMode == SelectionMode.MultiExtended;

            // ModifierKeys must equal the key exactly, so Ctrl+Shift clicks fall through to a
            // plain click. Ctrl and Shift only act in MultiExtended mode.
            if (ModifierKeys == Keys.Control && modeIsExtended)
            {
                if (selectedItemIndices.Contains(itemIndex))
                {
                    RemoveSelectedItem(itemIndex);
                }
                else
                {
                    this.setItemSelected(itemIndex, false, true);
                }
            }
            else if (ModifierKeys == Keys.Shift && modeIsExtended)
            {
                if (!this.selectedItemIndices.Contains(itemIndex))
                {
                    // The first and last entries of selectedItemIndices are in the order they were
                    // added. With no selection both are 0, so a Shift-click on item 4 selects
                    // items 0 through 4.
                    var topSelectedIndex = this.selectedItemIndices.Count > 0 ? this.selectedItemIndices[0] : 0;
                    var bottomSelectedIndex = this.selectedItemIndices.Count > 0 ? this.selectedItemIndices[this.selectedItemIndices.Count - 1] : 0;

                    if (itemIndex < topSelectedIndex)
                    {
                        for (int i = itemIndex; i <= bottomSelectedIndex; i++)
                        {
                            this.setItemSelected(i, false, true);
                        }
                    }
                    else if (itemIndex > bottomSelectedIndex)
                    {
                        for (int i = topSelectedIndex; i <= itemIndex; i++)
                        {
                            this.setItemSelected(i, false, true);
                        }
                    }
                    else
                    {
                        this.setItemSelected(itemIndex, false, true);
                    }
                }
            }
            else
            {
                // Clicking the only selected item changes nothing and raises no event. Any other
                // plain click replaces the selection and scrolls to the item.
                if (this.selectedItemIndices.Contains(itemIndex) && this.selectedItemIndices.Count == 1)
                    return;

                this.setItemSelected(itemIndex, true, true);

            }
            Invalidate();
        }

        protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            base.OnKeyDown(e);

            var keyData = e.KeyCode;
            // Every key moves a single selection through SelectedIndex, which replaces the
            // selection and scrolls to it. Down from -1 selects item 0.
            switch (keyData)
            {
                case System.Windows.Forms.Keys.Down:
                    {
                        if (this.SelectedIndex < Items.Count - 1)
                        {
                            this.SelectedIndex++;
                            break;
                        }

                        break;
                    }
                case System.Windows.Forms.Keys.Up:
                    {
                        if (this.SelectedIndex > 0)
                        {
                            this.SelectedIndex--;
                            break;
                        }
                        break;
                    }
                // Prior and Next are Page Up and Page Down. They move ten items, clamped to the
                // list ends, and only when something is selected.
                case System.Windows.Forms.Keys.Prior:
                    {
                        if (this.SelectedIndex != -1)
                        {
                            var prevIndex = Math.Max(0, this.SelectedIndex - 10);
                            this.SelectedIndex = prevIndex;
                        }
                        break;
                    }
                case System.Windows.Forms.Keys.Next:
                    {
                        if (this.SelectedIndex != -1)
                        {
                            var nextIndex = Math.Min(this.items.Count - 1, this.SelectedIndex + 10);
                            this.SelectedIndex = nextIndex;
                        }
                        break;
                    }
                case System.Windows.Forms.Keys.End:
                    {
                        // On an empty list this assigns -1, which clears the selection.
                        this.SelectedIndex = this.items.Count - 1;
                        break;
                    }
                case System.Windows.Forms.Keys.Home:
                    {
                        this.SelectedIndex = 0;
                        break;
                    }
                case System.Windows.Forms.Keys.Left:
                case System.Windows.Forms.Keys.Right:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Ignores X. It walks the items' bottom edges from the scroll offset and returns the first
        /// one below Y, or -1 past the last item. With an offset of -30 and 20-pixel rows the
        /// bottoms are -10, 10 and 30, so Y = 15 hits item 2.
        /// </summary>
        private int ItemHitTest(int X, int Y)
        {
            int posY = currentScrollTopLeft.Y;

            for (int i = 0; i < this.itemHeights.Count; i++)
            {
                posY += this.itemHeights[i];

                if (Y < posY)
                {
                    return i;
                }
            }

            return -1;
        }
        public int IndexFromPoint(Point p)
        {
            return ItemHitTest(p.X, p.Y);
        }
        public int IndexFromPoint(int x, int y)
        {
            return ItemHitTest(x, y);
        }
        #endregion

        #region frag
        public int TopIndex
        {
            // Returns the value from the last paint. Setting it scrolls that item to the top, as
            // far as the maximum offset allows.
            get { return topMostItem; }
            set { this.ensureItemTopMost(value); }
        }
        #endregion

        #region overrides
        public override void BeginUpdate()
        {
            base.BeginUpdate();

            
            this.topItemBeforeUpdate = null;
            this.topItemOffsetBeforeUpdate = 0;
            // Finds the first item whose top is at or below the top of the view. It remembers that
            // item and its on-screen Y, plus the raw offset as a fallback.
            var tmpScrollY = currentScrollTopLeft.Y;

            if (items.Count > 0)
            {
                for (int i = 0; i < this.Items.Count; i++)
                {
                    if (tmpScrollY >= 0)
                    {
                        this.topItemBeforeUpdate = this.Items[i];
                        this.topItemOffsetBeforeUpdate = tmpScrollY;
                        Console.WriteLine("Topmost item is: " + this.topItemBeforeUpdate);
                        break;
                    }
                    tmpScrollY += itemHeights[i];
                }
            }

            this.scrollOffsetBeforeUpdate = currentScrollTopLeft.Y;
        }

        public override void EndUpdate()
        {
            try
            {
                recalculateItemSize();
                if (this.topItemBeforeUpdate != null)
                {
                    try
                    {
                        var expectedOffset = 0;
                        bool targetItemFound = false;

                        // Suppose the remembered item sat at Y 8 and now follows three 20-pixel
                        // items. Then expectedOffset is 60 - 8 = 52, and the offset of -52 puts
                        // its top back at 8. Items are matched with Equals.
                        for (int i = 0; i < this.Items.Count; i++)
                        {
                            if (this.Items[i].Equals(this.topItemBeforeUpdate))
                            {
                                targetItemFound = true;
                                expectedOffset -= this.topItemOffsetBeforeUpdate;
                                break;
                            }
                            expectedOffset += itemHeights[i];
                        }

                        if (targetItemFound)
                        {
                            this.setScrollOffset(-expectedOffset);
                            // Returning here still runs the finally block, so base.EndUpdate and
                            // any deferred SelectedIndexChanged still happen.
                            return;
                        }
                    }

                    catch (Exception ex)
                    {
                        // A failure while restoring by item is logged and falls through to
                        // restoring the raw offset.
                        Devel.CriticalWriteLine("SmoothListBox EndUpdate failed: {0} {1}", ex, ex.StackTrace);
                        Devel.DebuggerBreak();

                    }
                }

                // Used when no item was recorded or it is gone. The old offset is clipped to the
                // new maximum.
                this.setScrollOffset(this.scrollOffsetBeforeUpdate.ClipToRange(-getMaximumScrollOffset(), 0));
            }
            catch (Exception)
            {
                Devel.DebuggerBreak();
                throw;
            }

            finally
            {
                base.EndUpdate();
            }


        }
        #endregion

        #region ScrollBy
        /// <summary>
        /// A positive delta scrolls toward the top. The result is clipped like any other offset.
        /// </summary>
        public void ScrollBy(int delta)
        {
            var to = this.currentScrollTopLeft.Y + delta;
            setScrollOffset(to);
        }
        #endregion
    }
}

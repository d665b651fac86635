/*
 * Holds the list data and the selection for a custom-painted list control, and raises
 * SelectedIndexChanged, MeasureItem and DrawItem. Items live in a BindingList. Any change to it
 * re-maps the selection to the items' new positions, asks the subclass to re-measure, and
 * repaints. The selection is kept as two parallel lists, one of items and one of their indices,
 * which setItemSelected fills in call order. Between BeginUpdate and EndUpdate,
 * SelectedIndexChanged is held back and raised once at the end. Subclasses supply measuring and
 * scrolling by overriding recalculateItemSize and ensureItemVisible.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Controls
{
    /// <summary>
    /// Supports:
    /// -handling of list change (List changed events are not affecting corresponding events in this object)
    /// -single and multiple selection
    /// -other selection modes are not supported!
    /// -extended drawing with callbacks
    /// </summary>
    [DesignerCategory("code")]
    public class SmoothListBoxBase : Control
    {
        #region events
        public event EventHandler SelectedIndexChanged;
        public event MeasureItemEventHandler MeasureItem;
        public event DrawItemEventHandler DrawItem;
        #endregion

        #region fields
        /// <summary>
        /// Edits through Items raise ListChanged, which drives handleListChanged.
        /// </summary>
        protected readonly BindingList<object> items = new BindingList<object>();
        /// <summary>
        /// This list holds the same entries as selectedItemIndices, position by position. Index 0
        /// of each is what SelectedItem and SelectedIndex return.
        /// </summary>
        protected readonly List<object> selectedItems = new List<object>();
        protected readonly List<int> selectedItemIndices = new List<int>();
        private bool beginUpdating;
        /// <summary>
        /// Set when a selection change happens during an update. EndUpdate turns it into one event.
        /// </summary>
        private bool duringBeginUpdatingSelectedIndexChangedHappens;

        protected BorderStyle borderStyle;
        protected SelectionMode selectionMode;
        #endregion

        #region constructors
        public SmoothListBoxBase()
        {
            // In the designer the constructor returns early, so styles, colour and the list
            // handler are not set up.
            if (Devel.IsDesignerRuntime())
                return;

            // The control paints everything itself with double buffering, and can take focus and
            // keyboard input.
            SetStyle(ControlStyles.UserPaint
                     | ControlStyles.Opaque
                     | ControlStyles.ResizeRedraw
                     | ControlStyles.Selectable
                     | ControlStyles.AllPaintingInWmPaint
                     | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.White;

            TabStop = true;
            selectionMode = System.Windows.Forms.SelectionMode.One;

            this.items.ListChanged += handleListChanged;
        }

        protected override void Dispose(bool disposing)
        {
            if (Devel.IsDesignerRuntime())
                return;

            this.items.ListChanged -= handleListChanged;
            base.Dispose(disposing);
        }

        void handleListChanged(object sender, ListChangedEventArgs e)
        {
            // The selection is fixed first, because the old indices may no longer match their
            // items after the change.
            refreshSelectedItems();
            recalculateItemSize();
            this.Invalidate();
        }

        /// <summary>
        /// Resizing changes item widths and can change measured heights, so the items are measured
        /// again after each bounds change.
        /// </summary>
        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            base.SetBoundsCore(x, y, width, height, specified);
            this.recalculateItemSize();
        }

        #endregion

        #region selection

        public SelectionMode SelectionMode
        {
            get { return this.selectionMode; }
            // Changing the mode clears the selection without raising SelectedIndexChanged.
            set
            {
                if (this.selectionMode != value)
                {
                    this.selectionMode = value;
                    this.selectedItems.Clear();
                    this.selectedItemIndices.Clear();
                }
            }
        }

        /// <summary>
        /// Rebuilds both selection lists by finding each selected object again. The event is raised
        /// only if an object has left the list, so a selected item that only moves, for example
        /// from index 2 to 3 after an insert at 0, changes the index silently.
        /// </summary>
        private void refreshSelectedItems()
        {
            var raiseSelectedIndexChanged = false;
            List<object> selectedItemsCopy = new List<object>(this.selectedItems);
            this.selectedItems.Clear();
            this.selectedItemIndices.Clear();
            foreach (object selectedItem in selectedItemsCopy)
            {
                int index = this.findItemIndex(selectedItem);
                if (index >= 0)
                {
                    this.selectedItems.Add(this.items[index]);
                    this.selectedItemIndices.Add(index);
                }
                else
                {
                    raiseSelectedIndexChanged = true;
                }
            }

            if (raiseSelectedIndexChanged)
            {
                this.fireSelectedIndexChanged();
            }
        }

        protected void fireSelectedIndexChanged()
        {
            // During an update, several changes collapse into a single event that EndUpdate
            // raises.
            if (beginUpdating)
            {
                this.duringBeginUpdatingSelectedIndexChangedHappens = true;
                return;
            }
            if (SelectedIndexChanged != null)
            {
                this.SelectedIndexChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Matches by reference, because == on object compares references. SelectedItem's setter
        /// matches with IndexOf instead.
        /// </summary>
        private int findItemIndex(object foreignItem)
        {
            for (int i = 0; i < this.items.Count; i++)
            {
                if (foreignItem == this.items[i])
                {
                    return i;
                }
            }

            return -1;
        }

        protected virtual void recalculateItemSize()
        {
        }
        #endregion

        #region BeginUpdate/EndUpdate workflow

        /// <summary>
        /// The update state is one flag, not a counter, so the first EndUpdate ends the deferral
        /// however many BeginUpdate calls came before.
        /// </summary>
        public virtual void BeginUpdate()
        {
            beginUpdating = true;
        }

        public virtual void EndUpdate()
        {
            beginUpdating = false;
            this.doPendingAction();
        }

        private void doPendingAction()
        {
            if (this.duringBeginUpdatingSelectedIndexChangedHappens)
            {
                this.duringBeginUpdatingSelectedIndexChangedHappens = false;
                this.fireSelectedIndexChanged();
            }
        }
        #endregion

        #region selected item/items properties

        public IList<object> Items
        {
            get
            {
                return this.items;
            }
        }

        /// <summary>
        /// Can be used even if multiple selection is enabled. First item in selection focus will be returned
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object SelectedItem
        {
            get
            {
                return this.selectedItems.Count > 0 ? this.selectedItems[0] : null;
            }
            set
            {
                // IndexOf matches by Equals. A value not found leaves the selection as it is.
                int index = this.items.IndexOf(value);
                if (index >= 0)
                {
                    this.setItemSelected(index, true, true);
                }
            }
        }

        /// <summary>
        /// Valid if multi selection is enabled, otherwise only first element of the list is valid
        /// </summary>
        public List<object> SelectedItems
        {
            get
            {
                // Returns a copy, so changing the returned list does not touch the selection.
                return new List<object>(this.selectedItems);
            }
        }
        /// <summary>
        /// Can be used even if multiple selection is enabled. First item in selection focus will be returned
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int SelectedIndex
        {
            get
            {
                return this.selectedItemIndices.Count > 0 ? this.selectedItemIndices[0] : -1;
            }
            set
            {
                // A valid index replaces the selection and scrolls to it, and -1 clears it. Any
                // other value is ignored.
                if (value < this.items.Count && value >= 0)
                {
                    this.setItemSelected(value, true, true);
                }
                else if (value == -1)
                {
                    this.setItemSelected(-1, true, true);
                }
            }
        }

        /// <summary>
        /// Valid if multi selection is enabled, otherwise only first element of the list is valid
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<int> SelectedItemIndices
        {
            get
            {
                return new List<int>(this.selectedItemIndices);
            }
            set
            {
                // Does not scroll. The first index replaces the selection and the rest are added,
                // with one SelectedIndexChanged for each index, or one in total during an update.
                if (value == null || value.Count == 0)
                {
                    this.setItemSelected(-1, true, false);
                }
                else
                {
                    bool clear = true;
                    foreach (var index in value)
                    {
                        this.setItemSelected(index, clear, false);
                        clear = false;
                    }
                }
            }
        }
        #endregion

        #region behavior

        public void ClearSelected()
        {
            this.setItemSelected(-1, true, false);
        }

        /// <summary>
        /// Removes the first matching entry from both lists and raises SelectedIndexChanged.
        /// </summary>
        protected void RemoveSelectedItem(int index)
        {
            this.selectedItemIndices.Remove(index);
            this.selectedItems.Remove(this.items[index]);
            this.fireSelectedIndexChanged();
        }
        #endregion

        #region frag
        /// <summary>
        /// An index of -1 or a clear request empties the selection. An index in range is then
        /// appended to both lists. Whether or not anything changed, the method always repaints and
        /// raises SelectedIndexChanged, which is deferred during an update.
        /// </summary>
        protected void setItemSelected(int index, bool clear_existing_selection, bool ensure_item_visible)
        {
            if ((index == -1) | (clear_existing_selection == true))
            {
                this.selectedItemIndices.Clear();
                this.selectedItems.Clear();
            }

            if (index >= 0 && index < this.items.Count)
            {
                this.selectedItemIndices.Add(index);
                this.selectedItems.Add(this.items[index]);
            }

            // An index past the end still reaches ensureItemVisible, which returns without
            // scrolling.
            if (index >= 0 & ensure_item_visible)
            {
                this.ensureItemVisible(index);
            }

            this.Invalidate();

            this.fireSelectedIndexChanged();
        }

        protected virtual void ensureItemVisible(int index)
        {
        }
        #endregion

        #region event triggers
        protected virtual void OnDrawItem(DrawItemEventArgs e)
        {
            // A DrawItem handler, when present, does all the drawing. Otherwise the default draws
            // text at the top-left of the bounds, with highlight colours when the state is exactly
            // Selected.
            if (this.DrawItem != null)
            {   
                this.DrawItem(this, e);
            }
            else
            {
                e.DrawBackground();
                e.DrawFocusRectangle();
                var textBounds = e.Bounds;
                Color textColor = SystemColors.ControlText;

                if (e.State == DrawItemState.Selected)
                {
                    using (Brush backBrush = new SolidBrush(SystemColors.Highlight))
                    {
                        e.Graphics.FillRectangle(backBrush, e.Bounds);
                    }
                    textColor = SystemColors.HighlightText;
                }

                using (SolidBrush textBrush = new SolidBrush(textColor))
                {
                    e.Graphics.DrawString(items[e.Index].ToString(), this.Font, textBrush, textBounds.Left, textBounds.Top);
                }
            }
        }

        protected void fireOnMeasureItem(MeasureItemEventArgs e)
        {
            if (this.MeasureItem != null)
            {
                this.MeasureItem(this, e);
            }
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            this.Invalidate();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            // Re-measures on focus, because measurement needs a window handle that may not have
            // existed before.
            this.recalculateItemSize();
            this.Invalidate();
        }

        /// <summary>
        /// Marks the navigation keys as input keys, so OnKeyDown receives them instead of the form
        /// using them to move focus.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Up:
                case Keys.Down:
                case Keys.Left:
                case Keys.Right:
                case Keys.Prior:
                case Keys.Next:
                case Keys.Home:
                case Keys.End:
                    return true;
            }
            return base.IsInputKey(keyData);
        }
        #endregion

        #region public properties
        /// <summary>
        /// Defaults to Normal. SmoothListBox's measuring checks only for OwnerDrawVariable.
        /// </summary>
        public DrawMode DrawMode { get; set; }
        

        public BorderStyle BorderStyle
        {
            get { return borderStyle; }
            set { borderStyle = value; Invalidate(); }
        }
        #endregion
    }
}

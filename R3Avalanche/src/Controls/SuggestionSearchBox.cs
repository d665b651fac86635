/*
 * Gives the user a search box that asks a suggestion provider for matches on every text change and
 * lists them in a borderless popup window under the control. Choosing an entry, by mouse down or
 * Enter, raises OnSuggestionClicked. The handlers' answers in the event args decide whether the
 * selection is cleared, the suggestion is added and the text is emptied. Selected suggestions show
 * as rounded buttons in a strip docked left of the text box, and the strip is rebuilt from
 * selectedSuggestions after every change. Arrow, Enter, Escape, Delete and Backspace keys move
 * focus between the text box, the popup list and those buttons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using Point = System.Drawing.Point;

namespace R3.Avalanche.Controls
{
    public class SuggestionSearchBox : UserControl
    {
        /// <summary>
        /// Fonts for the owner-drawn popup rows: the bold title sits on the upper line and the
        /// smaller subtitle on the lower line.
        /// </summary>
        readonly Font dropDownFontMainText = new Font("Tahoma", 10, FontStyle.Bold);
        readonly Font dropDownFontSubText = new Font("Tahoma", 8);

        ISearchSuggestionProvider suggestionProvider;
        string searchCategory;
        /// <summary>
        /// selectedSuggestions holds the selection; selectedSuggestionButtons holds one button per
        /// entry in the same order, so an index into one matches the other, which the button key
        /// handler relies on.
        /// </summary>
        readonly List<ISearchSuggestion> selectedSuggestions;
        readonly List<KryptonButton> selectedSuggestionButtons;

        /// <summary>
        /// The popup is its own top-level window, so it can reach past the bounds of the parent
        /// form.
        /// </summary>
        readonly NonFocusableForm dropDownForm;
        readonly ListBox dropDownList;
        /// <summary>
        /// Remembers which form's LocationChanged is subscribed, so the handler can be detached
        /// when the parent changes or the control is disposed.
        /// </summary>
        Form lastKnownParentForm;

        IContainer components;
        TextBox searchBox;
        KryptonContextMenu dropDownMenu;
        KryptonContextMenuItems dropDownItems;
        Panel searchBoxPanel;
        KryptonButton exampleButton;
        KryptonGroup kryptonGroup1;
        KryptonPanel buttonsArea;

        public event EventHandler<SearchSuggestionEventArgs> OnSuggestionClicked;
        public event EventHandler OnSelectedSuggestionsChanged;

        public SuggestionSearchBox()
        {
            InitializeComponent();

            selectedSuggestions = new List<ISearchSuggestion>();
            selectedSuggestionButtons = new List<KryptonButton>();
            // Runs with an empty selection so the button strip starts hidden; it needs buttonsArea
            // from InitializeComponent and the two lists created just above.
            updateSelectedSuggestionsView();

            exampleButton.Visible = false; // intentionally left in for the designer assuming some default

            dropDownForm = new NonFocusableForm
            {
                FormBorderStyle = FormBorderStyle.None,
                MinimizeBox = false,
                MaximizeBox = false,
                ControlBox = false,
                Size = new Size(300, 300),
                StartPosition = FormStartPosition.Manual,
                ShowInTaskbar = false
            };

            // The 36-pixel rows fit the two text lines drawn at offsets 3 and 19. IntegralHeight
            // is off so the list fills the popup height computed in showSuggestionList exactly.
            dropDownList = new ListBox
            {
                Dock = DockStyle.Fill,
                Parent = dropDownForm,
                BorderStyle = BorderStyle.Fixed3D,
                DrawMode = DrawMode.OwnerDrawFixed,
                ItemHeight = 36,
                IntegralHeight = false
            };
            dropDownList.DrawItem += dropDownList_DrawItem;
            dropDownList.MouseDown += dropDownList_MouseDown;
        }

        void dropDownList_MouseDown(object sender, MouseEventArgs e)
        {
            handleDropDownItemClicked();
        }

        void dropDownList_DrawItem(object sender, DrawItemEventArgs e)
        {
            // DrawItem can be raised with index -1, so rows outside the item range get no drawing
            // at all.
            if (e.Index >= 0 && e.Index < dropDownList.Items.Count)
            {
                GraphicsUtils.DrawListItemBackground(e);

                var item = dropDownList.Items[e.Index] as DropDownSuggestionItem;
                if (item != null)
                {
                    var r = e.Bounds;
                    var image = item.Icon;
                    e.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                    // The icon is centred vertically in the row. The text starts 24 pixels in, so
                    // an icon up to 20 pixels wide, drawn at offset 4, does not overlap it.
                    e.Graphics.DrawImage(image, r.Left + 4, r.Top + ((r.Height - image.Height) / 2), image.Width, image.Height);
                    e.Graphics.DrawString(item.MainText, dropDownFontMainText, Brushes.Black, new PointF(r.Left + 24, r.Top + 3));
                    e.Graphics.DrawString(item.SubText, dropDownFontSubText, Brushes.DimGray, new PointF(r.Left + 24, r.Top + 19));
                }
            }
        }

        /// <summary>
        /// Hidden from designer serialization, so the provider must be assigned in code at runtime.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DefaultValue((string)null)]
        public ISearchSuggestionProvider SuggestionProvider
        {
            get { return suggestionProvider; }
            set { suggestionProvider = value; }
        }

        public string SearchCategory
        {
            get { return searchCategory; }
            set { searchCategory = value; }
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the selection without the view update and
        /// change event.
        /// </summary>
        public List<ISearchSuggestion> SelectedSuggestions
        {
            get { return new List<ISearchSuggestion>(selectedSuggestions); }
        }

        /// <summary>
        /// Only clears and raises the change event when something was selected; calling it on an
        /// empty selection does nothing.
        /// </summary>
        public void ClearSelectedSuggestions()
        {
            if (selectedSuggestions.Any())
            {
                selectedSuggestions.Clear();
                updateSelectedSuggestionsView();
                fireSelectedSuggestionsChanged();
            }
        }

        /// <summary>
        /// A null provider or text that is empty after trimming gives a null list, which hides the
        /// popup. A provider that returns an empty list still shows a popup 4 pixels high.
        /// </summary>
        void searchBox_TextChanged(object sender, EventArgs e)
        {
            List<ISearchSuggestion> suggestions = null;
            var text = searchBox.Text.Trim();
            if (suggestionProvider != null && !string.IsNullOrEmpty(text))
            {
                suggestions = suggestionProvider.GetSuggestions(searchCategory, text);
            }
            
            showSuggestionList(suggestions);
        }

        /// <summary>
        /// Rebuilding inside BeginUpdate/EndUpdate redraws the list once, and clearing the items
        /// also drops any highlighted row. Focus goes back to the text box at the end so typing
        /// continues.
        /// </summary>
        void showSuggestionList(List<ISearchSuggestion> suggestions)
        {
            dropDownList.BeginUpdate();
            dropDownList.Items.Clear();
            if (suggestions != null)
            {
                foreach (var suggestion in suggestions)
                {
                    var item = new DropDownSuggestionItem
                    {
                        MainText = suggestion.SearchSuggestionTitle,
                        SubText = suggestion.SearchSuggestionSubtitle,
                        Icon = suggestion.SearchSuggestionIcon,
                        Tag = suggestion,
                    };
                    dropDownList.Items.Add(item);
                }

                var screenLocation = PointToScreen(new Point(0, Height));
                // For example, 3 suggestions give 3 * 36 + 4 = 112 pixels. The popup is placed at
                // the screen position of this control's bottom-left corner and is always 300 wide,
                // whatever the control's width.
                var suggestionDropDownHeight = (dropDownList.Items.Count * dropDownList.ItemHeight) + 4;
                var dropDownBounds = new Rectangle(screenLocation.X, screenLocation.Y, 300, suggestionDropDownHeight);
                WindowsUtils.ShowWindowAndBringToFrontWithoutStealingFocus(dropDownForm, dropDownBounds);
            }
            else
            {
                dropDownForm.Hide();
            }
            dropDownList.EndUpdate();
            searchBox.Focus();
        }

        /// <summary>
        /// A null suggestion is ignored. The handlers may change the three flags first, and the
        /// results then drive the selection update.
        /// </summary>
        void handleItemClicked(ISearchSuggestion suggestion)
        {
            if (suggestion != null)
            {
                bool requestClearSelection;
                bool requestedAddToSelection;
                bool requestedClearTextBox;
                fireSuggestionClicked(suggestion, out requestClearSelection, out requestedAddToSelection, out requestedClearTextBox);
                processClickedSuggestionDropDownItem(suggestion, requestClearSelection, requestedAddToSelection, requestedClearTextBox);
            }
        }

        void processDeleteSelection(ISearchSuggestion suggestion)
        {
            if (suggestion != null && selectedSuggestions.Contains(suggestion))
            {
                selectedSuggestions.Remove(suggestion);
                updateSelectedSuggestionsView();
                fireSelectedSuggestionsChanged();
            }
        }

        /// <summary>
        /// Clearing runs before adding, so with both flags set the selection becomes just the
        /// clicked suggestion. The change event fires once even when both steps ran. Add does not
        /// look for an existing entry, so picking the same suggestion twice lists it twice.
        /// </summary>
        void processClickedSuggestionDropDownItem(ISearchSuggestion suggestion, bool requestClearSelection, bool requestedAddToSelection, bool requestedClearTextBox)
        {
            bool changed = false;
            if (requestClearSelection)
            {
                selectedSuggestions.Clear();
                changed = true;
            }

            if (requestedAddToSelection)
            {
                selectedSuggestions.Add(suggestion);
                changed = true;
            }

            if (changed)
            {
                updateSelectedSuggestionsView();
                fireSelectedSuggestionsChanged();
            }

            // Clearing the text raises TextChanged with empty text, which hides the popup through
            // showSuggestionList.
            if (requestedClearTextBox)
            {
                searchBox.Clear();
                searchBox.Focus();
            }
        }
        
        void fireSelectedSuggestionsChanged()
        {
            if (OnSelectedSuggestionsChanged != null)
            {
                // Subscribers receive null instead of an EventArgs instance.
                OnSelectedSuggestionsChanged(this, null);
            }
        }

        /// <summary>
        /// With no subscribers the defaults from SearchSuggestionEventArgs apply: keep the
        /// selection, add the suggestion and clear the text.
        /// </summary>
        void fireSuggestionClicked(ISearchSuggestion suggestion, out bool requestedClearSelection, out bool requestedAddToSelection, out bool requestedClearTextBox)
        {
            var eventArgs = new SearchSuggestionEventArgs(suggestion);
            if (OnSuggestionClicked != null)
            {
                OnSuggestionClicked(this, eventArgs);
            }
            requestedClearSelection = eventArgs.RequestAutoSelectionClear;
            requestedAddToSelection = eventArgs.RequestAutoAddToSelection;
            requestedClearTextBox = eventArgs.RequestAutoClearTextBox;
        }
        
        /// <summary>
        /// Detaches every old button and its key handler, then builds new ones. Total width is the
        /// smaller of 70% of the control width and 150 per suggestion, split evenly. For example,
        /// width 329 with 3 suggestions gives min(230.3, 450) = 230 and 76 per button at x = 3, 79
        /// and 155, with a strip 236 wide. Integer division leaves any remainder unused.
        /// </summary>
        void updateSelectedSuggestionsView()
        {
            foreach (var button in selectedSuggestionButtons)
            {
                button.Parent = null;
                button.PreviewKeyDown -= suggestionButton_PreviewKeyDown;
            }
            selectedSuggestionButtons.Clear();

            if (selectedSuggestions.Count == 0)
            {
                buttonsArea.Visible = false;
            }
            else
            {
                if (selectedSuggestions.Any())
                {
                    var maxWidthPerButton = 150;
                    var fullButtonsWidth = (int)Math.Min(Width * 0.7, maxWidthPerButton * selectedSuggestions.Count);

                    var buttonWidth = fullButtonsWidth / selectedSuggestions.Count;
                    var x = 3;

                    foreach (var suggestion in selectedSuggestions)
                    {
                        var button = createButtonForSuggestion(suggestion);
                        // Buttons are 6 pixels shorter than the control, so 26 high at the default
                        // height of 32.
                        button.Bounds = new Rectangle(x, 2, buttonWidth, Height - 6);
                        button.Parent = buttonsArea;
                        selectedSuggestionButtons.Add(button);

                        x += buttonWidth;
                    }
                    buttonsArea.Width = fullButtonsWidth + 6;
                }
                buttonsArea.Visible = true;
            }
        }

        KryptonButton createButtonForSuggestion(ISearchSuggestion suggestion)
        {
            var button = new KryptonButton
            {
                StateCommon =
                {
                    Border = { Rounding = 8 },
                    Content = { Padding = new Padding(-8) },
                }
            };
            button.Text = suggestion.SearchSuggestionTitle;
            button.Values.Image = suggestion.SearchSuggestionIcon;
            button.Tag = suggestion;
            button.PreviewKeyDown += suggestionButton_PreviewKeyDown;
            return button;
        }

        /// <summary>
        /// Delete keeps focus at the same index, which is now the next button; Backspace moves to
        /// the previous one. The index is looked up before the deletion and applied to the rebuilt
        /// button list. For example, with [A, B, C], Delete on B focuses C and Backspace on B
        /// focuses A. If no button exists at that index, focus returns to the text box.
        /// </summary>
        void suggestionButton_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            var button = sender as KryptonButton;
            if (button != null)
            {
                if (e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back)
                {
                    var index = selectedSuggestionButtons.IndexOf(button);
                    var suggestion = button.Tag as ISearchSuggestion;
                    if (suggestion != null)
                    {
                        processDeleteSelection(suggestion);

                        var newFocusIndex = (e.KeyCode == Keys.Back) ? index - 1 : index;
                        if (newFocusIndex >= 0 && newFocusIndex < selectedSuggestionButtons.Count)
                        {
                            selectedSuggestionButtons[newFocusIndex].Focus();
                        }
                        else
                        {
                            searchBox.Focus();
                        }
                    }
                }
                else if (e.KeyCode == Keys.Right)
                {
                    // Right on the last button hands focus to the text box, so arrow keys pass
                    // from the strip into the text.
                    if (sender == selectedSuggestionButtons.Last())
                    {
                        searchBox.Focus();
                        e.IsInputKey = false;
                    }
                }
            }
        }

        /// <summary>
        /// Enter picks an entry only when a row is highlighted. Down clamps at the last row, and
        /// from -1 it moves to row 0. Up can reach -1, which means no row is highlighted. Setting
        /// IsInputKey for the arrows marks them as input rather than focus navigation.
        /// </summary>
        void searchBox_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Return && dropDownForm.Visible && dropDownList.SelectedIndex >= 0)
            {
                handleDropDownItemClicked();
                e.IsInputKey = false;
            }
            else if (e.KeyCode == Keys.Down && dropDownForm.Visible)
            {
                dropDownList.SelectedIndex = Math.Min(dropDownList.SelectedIndex + 1, dropDownList.Items.Count - 1);
                e.IsInputKey = true;
            }
            else if (e.KeyCode == Keys.Up && dropDownForm.Visible)
            {
                dropDownList.SelectedIndex = Math.Max(dropDownList.SelectedIndex - 1, -1);
                e.IsInputKey = true;
            }
            else if (e.KeyCode == Keys.Escape && dropDownForm.Visible)
            {
                dropDownForm.Hide();
                e.IsInputKey = false;
            }
            else
            {
                // When the caret is at position 0 with nothing selected, Backspace or Left jumps
                // to the last selected-suggestion button.
                if (searchBox.SelectionStart == 0 && searchBox.SelectionLength == 0)
                {
                    if (e.KeyCode == Keys.Back || e.KeyCode == Keys.Left)
                    {
                        var lastButton = selectedSuggestionButtons.Any() ? selectedSuggestionButtons.Last() : null;
                        if (lastButton != null)
                        {
                            lastButton.Focus();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works from the list's current SelectedItem, so a mouse down or Enter with no highlighted
        /// row does nothing.
        /// </summary>
        void handleDropDownItemClicked()
        {
            var dropDownItem = dropDownList.SelectedItem as DropDownSuggestionItem;
            if (dropDownItem != null)
            {
                var suggestion = dropDownItem.Tag as ISearchSuggestion;
                handleItemClicked(suggestion);
            }
        }

        void dropDownMenu_Opened(object sender, EventArgs e)
        {
            searchBox.Focus();
        }

        /// <summary>
        /// A new parent can mean a different containing form, so the location subscription is
        /// rechecked each time.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            updateParentForm(ParentForm);
        }

        /// <summary>
        /// Detaches from the old form before attaching to the new one, so no form ever holds two
        /// handlers; passing null only detaches.
        /// </summary>
        void updateParentForm(Form parentForm)
        {
            if (lastKnownParentForm != parentForm)
            {
                if (lastKnownParentForm != null)
                {
                    lastKnownParentForm.LocationChanged -= handleParentFormLocationChanged;
                }
                lastKnownParentForm = parentForm;
                if (lastKnownParentForm != null)
                {
                    lastKnownParentForm.LocationChanged += handleParentFormLocationChanged;
                }
            }
        }

        /// <summary>
        /// Keeps a visible popup under the control when the form moves; its size is left as it was.
        /// </summary>
        void handleParentFormLocationChanged(object sender, EventArgs e)
        {
            if (dropDownForm.Visible)
            {
                var screenLocation = PointToScreen(new Point(0, Height));
                dropDownForm.Location = screenLocation;
            }
        }

        void searchBox_Leave(object sender, EventArgs e)
        {
            // ReSharper disable once ConvertClosureToMethodGroup
            GuiThreadInvoker.CallSafely(this, () => dropDownForm.Hide());
        }

        /// <summary>
        /// The popup form is disposed whatever the disposing flag is. The parent form's
        /// LocationChanged handler is also removed so that form no longer refers to this control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (dropDownList != null)
            {
                dropDownList.Parent = null;
                dropDownList.Dispose();
            }
            if (dropDownForm != null)
            {
                dropDownForm.Dispose();
            }

            updateParentForm(null);
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            searchBox = new TextBox();
            dropDownMenu = new KryptonContextMenu();
            dropDownItems = new KryptonContextMenuItems();
            searchBoxPanel = new Panel();
            exampleButton = new KryptonButton();
            kryptonGroup1 = new KryptonGroup();
            buttonsArea = new KryptonPanel();
            searchBoxPanel.SuspendLayout();
            ((ISupportInitialize)kryptonGroup1).BeginInit();
            ((ISupportInitialize)kryptonGroup1.Panel).BeginInit();
            kryptonGroup1.Panel.SuspendLayout();
            kryptonGroup1.SuspendLayout();
            ((ISupportInitialize)buttonsArea).BeginInit();
            buttonsArea.SuspendLayout();
            SuspendLayout();
            // 
            // searchBox
            // 
            searchBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            searchBox.BorderStyle = BorderStyle.None;
            searchBox.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            searchBox.Location = new Point(1, 6);
            searchBox.Name = "searchBox";
            searchBox.Size = new Size(230, 18);
            searchBox.TabIndex = 0;
            searchBox.TextChanged += searchBox_TextChanged;
            searchBox.PreviewKeyDown += searchBox_PreviewKeyDown;
            searchBox.Leave += searchBox_Leave;
            // 
            // dropDownMenu
            // 
            dropDownMenu.Items.AddRange(new KryptonContextMenuItemBase[] { dropDownItems });
            dropDownMenu.Opened += dropDownMenu_Opened;
            // 
            // searchBoxPanel
            // 
            searchBoxPanel.Controls.Add(searchBox);
            searchBoxPanel.Dock = DockStyle.Fill;
            searchBoxPanel.Location = new Point(94, 0);
            searchBoxPanel.MinimumSize = new Size(160, 20);
            searchBoxPanel.Name = "searchBoxPanel";
            searchBoxPanel.Size = new Size(233, 30);
            searchBoxPanel.TabIndex = 1;
            // 
            // exampleButton
            // 
            exampleButton.Dock = DockStyle.Left;
            exampleButton.Location = new Point(2, 2);
            exampleButton.Name = "exampleButton";
            exampleButton.Size = new Size(90, 26);
            exampleButton.StateCommon.Back.Color1 = Color.AliceBlue;
            exampleButton.StateCommon.Back.Color2 = Color.AliceBlue;
            exampleButton.StateCommon.Border.DrawBorders = PaletteDrawBorders.Top | PaletteDrawBorders.Bottom | PaletteDrawBorders.Left | PaletteDrawBorders.Right;
            exampleButton.StateCommon.Border.Rounding = 8;
            exampleButton.StateCommon.Content.AdjacentGap = 2;
            exampleButton.StateCommon.Content.Padding = new Padding(-8);
            exampleButton.TabIndex = 0;
            exampleButton.Values.Text = "Example";
            // 
            // kryptonGroup1
            // 
            kryptonGroup1.Dock = DockStyle.Fill;
            kryptonGroup1.Location = new Point(0, 0);
            kryptonGroup1.Name = "kryptonGroup1";
            kryptonGroup1.Panel.Controls.Add(searchBoxPanel);
            kryptonGroup1.Panel.Controls.Add(buttonsArea);
            kryptonGroup1.Size = new Size(329, 32);
            kryptonGroup1.TabIndex = 1;
            // 
            // buttonsArea
            // 
            buttonsArea.Controls.Add(exampleButton);
            buttonsArea.Dock = DockStyle.Left;
            buttonsArea.Location = new Point(0, 0);
            buttonsArea.Name = "buttonsArea";
            buttonsArea.Padding = new Padding(2);
            buttonsArea.Size = new Size(94, 30);
            buttonsArea.TabIndex = 1;
            // 
            // SuggestionSearchBox
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            Controls.Add(kryptonGroup1);
            Name = "SuggestionSearchBox";
            Size = new Size(329, 32);
            searchBoxPanel.ResumeLayout(false);
            searchBoxPanel.PerformLayout();
            ((ISupportInitialize)kryptonGroup1.Panel).EndInit();
            kryptonGroup1.Panel.ResumeLayout(false);
            ((ISupportInitialize)kryptonGroup1).EndInit();
            kryptonGroup1.ResumeLayout(false);
            ((ISupportInitialize)buttonsArea).EndInit();
            buttonsArea.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
    
    /// <summary>
    /// Carries the clicked suggestion plus three flags that handlers can change to steer what the
    /// search box does next.
    /// </summary>
    public class SearchSuggestionEventArgs : EventArgs
    {
        public ISearchSuggestion Suggestion { get; set; }

        public bool RequestAutoSelectionClear { get; set; }
        public bool RequestAutoAddToSelection { get; set; }
        public bool RequestAutoClearTextBox { get; set; }

        /// <summary>
        /// Defaults: keep the current selection, add the suggestion and clear the text box.
        /// </summary>
        public SearchSuggestionEventArgs(ISearchSuggestion suggestion)
        {
            RequestAutoSelectionClear = false;
            RequestAutoAddToSelection = true;
            RequestAutoClearTextBox = true;
            
            Suggestion = suggestion;
        }
    }

    /// <summary>
    /// One popup row; Tag holds the ISearchSuggestion that handleDropDownItemClicked reads back.
    /// </summary>
    public class DropDownSuggestionItem
    {
        public string MainText;
        public string SubText;
        public Image Icon;
        public object Tag;

        public DropDownSuggestionItem()
        {
        }

        public DropDownSuggestionItem(string mainText, string subText, Image icon, object tag)
        {
            MainText = mainText;
            SubText = subText;
            Icon = icon;
            Tag = tag;
        }
    }

    /// <summary>
    /// A popup form that does not become active when clicked, so keyboard focus stays in the search
    /// text box while the user clicks a row.
    /// </summary>
    class NonFocusableForm : Form
    {
        const int WmMouseactivate = 33;

        protected override void DefWndProc(ref Message m)
        {
            if (m.Msg == WmMouseactivate)
            {
                m.Result = (IntPtr)3; // MA_NOACTIVATE;
                return;
            }
            base.DefWndProc(ref m);
        }

        /// <summary>
        /// Hides Form.Show with new, so it runs only when called through a NonFocusableForm
        /// reference; a call through a Form reference uses the normal activating Show.
        /// </summary>
        public new void Show()
        {
            WindowsUtils.ShowWindowWithoutStealingFocus(this);
            WindowsUtils.BringWindowToFrontWithoutStealingFocus(this);
        }
    }
}

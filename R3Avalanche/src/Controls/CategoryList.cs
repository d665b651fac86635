/*
 * Shows a bindable list of categorized items in an owner-drawn ListBox, inserting heading rows
 * between groups. Any change to Items, the icon lists, the visible categories or the preferred
 * order calls rebuildList, which clears every row and regrows them. Items are grouped by category,
 * preferred categories come first and the rest sort alphabetically, and hidden categories are
 * skipped. After regrowing, the old selection is restored by heading text or item Guid, otherwise
 * by index. BeginUpdate and EndUpdate defer rebuilds during bulk edits.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using R3.Avalanche.Types;

namespace R3.Avalanche.Controls
{
	/// <summary>
	/// A simple control like ListBox, except that the items are categorised.  
	/// </summary>
	public class CategoryList : UserControl
	{
		private System.ComponentModel.IContainer components;
		private ListBox listBox;
		/// <summary>
		/// True only while rebuildList runs; it mutes SelectedIndexChanged and makes a nested
		/// rebuild throw.
		/// </summary>
		private bool rebuildingList = false;

		//items are organized in groups, where groups appear as category list items.
		protected BindingList<ICategorizableItem> actualItems;
		protected ImagesList itemIcons;
		protected ImagesList categoryIcons;
		/// <summary>
		/// Passed to each item's GetCategory when grouping, so it decides which category every item
		/// falls into.
		/// </summary>
		protected string categoryStyle;

		//stuff to hide or make visible categories
		protected List<string> visibleCategories;
		/// <summary>
		/// Categories named here are listed first in this order; names with no items are ignored.
		/// </summary>
		protected List<string> preferredCategoryOrder;

		#region Myself
		/// <summary>
		/// Raised with null event args, both for user selection changes and for index changes
		/// caused by a rebuild.
		/// </summary>
		public event EventHandler SelectionChanged;


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.listBox = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // listBox
            // 
            this.listBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.listBox.FormattingEnabled = true;
            this.listBox.IntegralHeight = false;
            this.listBox.Location = new System.Drawing.Point(0, 0);
            this.listBox.Name = "listBox";
            this.listBox.Size = new System.Drawing.Size(489, 434);
            this.listBox.TabIndex = 0;
            this.listBox.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.listBox_DrawItem);
            this.listBox.SelectedIndexChanged += new System.EventHandler(this.listBox_SelectedIndexChanged);
            this.listBox.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.listBox_MeasureItem);
            // 
            // CategoryList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.listBox);
            this.Name = "CategoryList";
            this.Size = new System.Drawing.Size(489, 434);
            this.ResumeLayout(false);
        }
		#endregion

		#region Construction
		public CategoryList()
        {
			InitializeComponent();

			actualItems = new BindingList<ICategorizableItem>();
			// Every add, remove or item change in the BindingList runs through
			// onActualItemsListChanged, which either rebuilds now or marks a deferred rebuild.
			actualItems.ListChanged += onActualItemsListChanged;
		}

		#endregion

		#region Properties

		/// <summary>
		/// This collection is being edited in realtime!  Please only expect to add and delete items!
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DefaultValue(null)]
		public BindingList<ICategorizableItem> Items
		{
			// Returns the live list; each edit triggers ListChanged and so a rebuild unless
			// BeginUpdate is in effect.
			get { return actualItems; }
		}

		[DefaultValue(null)]
		public ImagesList ItemIcons
		{
			get { return itemIcons; }
			// Rows hold the icon list they were built with, so rows are rebuilt to pick up the new
			// images.
			set { itemIcons = value; rebuildList(); }
		}

		[DefaultValue(null)]
		public ImagesList CategoryIcons
		{
			get { return categoryIcons; }
			set { categoryIcons = value; rebuildList(); }
		}

		/// <summary>
		/// Readonly property based on which category an item belongs to.
		/// </summary>
		[Browsable(false), DefaultValue(null)]
		public string SelectedCategory
		{
			get
			{
				// Non-null only when a heading row is selected; selecting an ordinary item returns
				// null, not that item's category.
				if (listBox.SelectedItem is CategoryHeading)
				{
					return ((CategoryHeading)listBox.SelectedItem).Heading;
				}
				else
                {
					return null;
                }
			}
		}

		/// <summary>
		/// Only categories listed will ever be displayed.
		/// </summary>
		[Browsable(false), DefaultValue(null)]
		public List<string> VisibleCategories
		{
			get { return visibleCategories; }
			set
			{
				// Compared by reference, so editing the same list instance in place neither
				// rebuilds nor raises VisibleCategoriesChanged.
				if (visibleCategories != value)
				{
					visibleCategories = value;
					rebuildList();

					if (VisibleCategoriesChanged != null) VisibleCategoriesChanged(this, null);
				}
			}
		}

		public event EventHandler VisibleCategoriesChanged;

		[Browsable(false), DefaultValue(null)]
		public List<string> PreferredCategoryOrder
		{
			get { return preferredCategoryOrder; }
			set { preferredCategoryOrder = value; rebuildList(); }
		}

		[DefaultValue(null), Browsable(false)]
		public ICategorizableItem SelectedItem
		{
			get { return (listBox.SelectedItem is CategorizedListItem) ? ((CategorizedListItem)listBox.SelectedItem).Item : null; }
			set
			{
				// Matching is by reference, not by Guid; if no row holds the value the index stays
				// -1, which clears the selection.
				int index = -1;
				foreach (IListboxItem item in listBox.Items)
				{
					if 
                    (
                        item is CategorizedListItem && 
                        ((CategorizedListItem)item).Item == value
                    )
					{
						index = listBox.Items.IndexOf(item);
						break;
					}
				}
				listBox.SelectedIndex = index;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Hack to stop the display updating when there are many adds or deletes. call endupdate when done.
		/// </summary>
		public void BeginUpdate()
		{
			// There is no nesting count: a single EndUpdate ends the deferral however many
			// BeginUpdate calls came before it.
			updating = true;
		}

        

        public void EndUpdate()
		{
			// At most one rebuild happens, however many list changes were deferred.
			if (updating)
			{
				updating = false;

				if (requiresUpdate)
				{
					rebuildList();
					requiresUpdate = false;
				}
			}
		}


		#endregion

		#region Internal Methods

		protected bool updating, requiresUpdate;
		private void onActualItemsListChanged(object sender, ListChangedEventArgs e)
		{
            if (!updating)
            {
                rebuildList();
            }
			else
            {
                requiresUpdate = true;
            }
		}

		private void rebuildList()
		{
			// Guards against a ListChanged or property setter firing while rows are being regrown.
			if (rebuildingList) throw new Exception("List is already being rebuilt - why has something changed during this process?");

			bool selectionChanged = false;

			// Paired with EndUpdate in the finally block so that an exception cannot leave the
			// ListBox frozen.
			listBox.BeginUpdate();
			rebuildingList = true;
			try
			{

			//remember old selection
			object oldSelection = listBox.SelectedItem;
			int oldIndex = listBox.SelectedIndex;
			int oldTop = listBox.TopIndex;

			//clear out running rows
			listBox.Items.Clear();

			if (actualItems != null)
			{
				//group items by category
				Dictionary<string, List<ICategorizableItem>> categorized = new Dictionary<string, List<ICategorizableItem>>();
				foreach (ICategorizableItem item in actualItems)
				{
					// The category string is used as a dictionary key, so an item returning a null
					// category makes the dictionary throw.
					string category = item.GetCategory(categoryStyle);
					if (!categorized.ContainsKey(category))
						categorized[category] = new List<ICategorizableItem>();
					categorized[category].Add(item);
				}

				//fetch all the categories
				List<string> unprioritizedCategories = new List<string>(categorized.Keys);

				//pull out the preferred categories, in the order given
				List<string> categories = new List<string>();
				if (preferredCategoryOrder != null)
				{
					foreach (string category in preferredCategoryOrder)
					{
						// Removing the category once it is taken means a name repeated in the
						// preferred list is placed only once.
						if (unprioritizedCategories.Contains(category))
						{
							categories.Add(category);
							unprioritizedCategories.Remove(category);
						}
					}
				}
				// Example: preferred order [B] with categories {C, A, B} gives B, then A and C in
				// sorted order.
				unprioritizedCategories.Sort();

				//remainder are added in 
				categories.AddRange(unprioritizedCategories);

				//go through each category
				foreach (string category in categories)
				{
					//filter by visibility
					if (visibleCategories == null || visibleCategories.Contains(category))
					{
						List<ICategorizableItem> items = categorized[category];

						//sort items within it
						items.Sort(compareCategorizableListItems);

						//stipulate if category has to be shown (ie hide building names if there's only one building in the list).
						bool showCategory = (visibleCategories != null ? visibleCategories.Count : categories.Count) > 1;

						//add on category heading
						if (showCategory)
							listBox.Items.Add(new CategoryHeading(category, categoryIcons));

						//for each item
						if (items != null)
						{
							// Items are indented 40 pixels to sit under heading icons, otherwise
							// 3.
							int indent = (categoryIcons != null && showCategory) ? 40 : 3;

							foreach (ICategorizableItem item in items)
							{
								//add it on
								listBox.Items.Add(new CategorizedListItem(item, itemIcons, indent, category));
							}
						}
					}
				}

				//manage selection
				object correspondingNewItem = null;
				// Example for the index fallback: with old index 5 and only 4 rows left, the first
				// test fails and the index becomes min(4, 3) = 3. With no prior selection,
				// oldIndex is -1, so -1 is set again and selectionChanged is still set.
				if (oldSelection != null && doesListBoxContainEqualItem(oldSelection, out correspondingNewItem))
				{
					listBox.SelectedItem = correspondingNewItem;
				}
				else
				{
					if (listBox.Items.Count > oldIndex)
					{
						listBox.SelectedIndex = oldIndex;
						selectionChanged = true;
					}
					else
					{
						listBox.SelectedIndex = Math.Min(oldIndex - 1, listBox.Items.Count - 1);
						selectionChanged = true;
					}
				}

				//reset viewable part of list box.
				listBox.TopIndex = Math.Min(oldTop, listBox.Items.Count - 1);
			}

			}
			finally
			{
			// Cleared before SelectionChanged is raised below, so handlers may change the list
			// again without hitting the re-entry exception.
			rebuildingList = false;
			listBox.EndUpdate();
			}

			//fire event for changed selection if causes by rebuild (otherwise is done elsewhere and hooking this flag is b0rked).
			if (selectionChanged && SelectionChanged != null)
				SelectionChanged(this, null);
		}

		private int compareCategorizableListItems(ICategorizableItem a, ICategorizableItem b)
		{
			// Orders by caption with Comparer.Default, which uses culture-aware comparison for
			// strings and puts null captions first.
			return Comparer.Default.Compare(a.CategorizableItemCaption, b.CategorizableItemCaption);
		}

		/// <summary>
		/// Rows are new objects after each rebuild, so matching uses heading text for headings and
		/// the item's Guid for items; reference equality would never match.
		/// </summary>
		private bool doesListBoxContainEqualItem(object old_selection, out object equivalent_item)
		{
			//this handles potentially equal but non-identical items.  
			//as proper binary equality or class override eq stuff may not be relevant in our case, we 
			//instead just test `object.Guid == existing.Guid`

			if (old_selection is CategoryHeading)
			{
				foreach (object item in listBox.Items)
				{
					if (item is CategoryHeading 
                        && ((CategoryHeading)item).Heading == ((CategoryHeading)old_selection).Heading)
					{
						equivalent_item = item;
						return true;
					}
				}
			}
			else if (old_selection is CategorizedListItem)
			{
				ICategorizableItem old_item = ((CategorizedListItem)old_selection).Item;
				foreach (object item in listBox.Items)
				{
					if (item is CategorizedListItem 
                        && ((CategorizedListItem)item).Item.Guid == old_item.Guid)
					{
						equivalent_item = item;
						return true;
					}
				}
			}

			equivalent_item = null;
			return false;
		}

		private void listBox_MeasureItem(object sender, MeasureItemEventArgs e)
		{
			PaintingUtils.MeasureListboxItem(listBox, e);
		}

		private void listBox_DrawItem(object sender, DrawItemEventArgs e)
		{
			PaintingUtils.DrawListboxItem(listBox, e);
		}

		private void listBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Rebuild-driven changes are reported once, at the end of rebuildList, instead of on
			// each row change.
			if (rebuildingList)
				return;

			//pass through
			if (SelectionChanged != null)
				SelectionChanged(this, null);
		}

		public bool IsCategoryVisible(string category)
		{
			// A null visible list means every category counts as visible.
			return visibleCategories == null || visibleCategories.Contains(category);
		}

		#endregion

		#region Subclasses

		/// <summary>
		/// A heading row: an optional icon looked up by heading text, then bold text and a
		/// horizontal rule drawn by a TextPaintHelper.
		/// </summary>
		internal class CategoryHeading : IListboxItem
		{
			private string heading;
			private ImagesList iconImages;
			private R3.Avalanche.Utils.TextPaintHelper helper;
			private Image image;

			public CategoryHeading(string heading, ImagesList iconImages)
			{
				this.heading = heading;
				this.iconImages = iconImages;

				this.helper = new R3.Avalanche.Utils.TextPaintHelper();

				refreshVisuals();
			}

			private static Color ALMOST_BLACK = Color.FromArgb(40, 40, 40);
			private static Color DISABLED_COLOR = Color.FromArgb(222, 228, 248);
			private const int MARGIN = 5;
			private const int VERTICAL_GAP = 3;
			private const int IMAGE_GAP = 5;

			private int imageWidth = 44;

			public string Heading { get { return heading; } }

			private void refreshVisuals()
			{
				image = iconImages != null ? iconImages.Images[heading] : null;
				// The icon is drawn square, so its width also serves as its height in layout and
				// height checks.
				imageWidth = image != null ? image.Width : 0;

				buildLines();
			}

			private void buildLines()
			{
				helper.Reset();

				helper.AddGap(VERTICAL_GAP * 2);
				// Text x offset is margin plus icon plus gap; a 32-pixel icon gives 5 + 32 + 5 =
				// 42, no icon gives 5.
				helper.AddLine(MARGIN + imageWidth + (imageWidth > 0 ? IMAGE_GAP : 0)
					, heading, Avalanche.Utils.ClientFonts.Tahoma_9pt_Bold, ALMOST_BLACK);
				helper.AddHorizontalRule(MARGIN + imageWidth + (imageWidth > 0 ? IMAGE_GAP : 0), Color.CornflowerBlue);
				helper.AddGap(VERTICAL_GAP);
			}

			public int CalculateHeight(System.Drawing.Graphics g, int regionWidth)
			{
				int height = helper.CalculateHeight(g, regionWidth - imageWidth);
				// Row height is the larger of the text block and the icon height plus 6 pixels.
				return Math.Max(this.imageWidth + VERTICAL_GAP * 2, height);
			}

			public void PaintTo(System.Drawing.Graphics g, System.Drawing.Rectangle rect, bool selected, bool enabled)
			{
				Avalanche.Utils.GraphicsUtils.PaintListItemBackground(g, rect, selected, enabled, Color.White, DISABLED_COLOR);

				if (image != null)
					g.DrawImage(image, rect.Left + MARGIN, rect.Top + VERTICAL_GAP * 2, imageWidth, imageWidth);

				helper.PaintTo(g, rect, selected);
			}

			public bool PassesFilter(string filter)
			{
				// Headings pass only an empty or null filter, so any filter text removes them.
				return filter == null || filter.Length == 0;
			}
		}

		#endregion
	}
}

/*
 * Renders one list entry as a bold caption, an optional grey sub-caption and an optional icon,
 * indented by a fixed amount, and tests it against filter text. The constructor and the Item
 * setter both call refreshVisuals, which looks up the icon, caches its size and rebuilds the text
 * lines in the TextPaintHelper. CalculateHeight and PaintTo only read that cached state, so
 * caption or icon changes show only after Item is assigned again.
 */
using System;
using System.Drawing;

using R3.Avalanche.Types;
using R3.Avalanche.Utils;


namespace R3.Avalanche.Controls
{
    /// <summary>
    /// Implements IListboxItem
    /// Displays a caption and sub-caption, a category name (used in filter matching but not displayed visually)
    /// and an icon. The category's purpose is to allow nesting items within a grouping/category, with
    /// the category name being mostly a relatively unused string.
    /// </summary>
    public class CategorizedListItem : IListboxItem
    {


        static Color ALMOST_BLACK = Color.FromArgb(40, 40, 40);
        static Color DISABLED_COLOR = Color.FromArgb(222,228,248);

        ICategorizableItem item;
        ImagesList iconImages;
        TextPaintHelper helper;
        Image image;

        int imageWidth;
        int imageHeight;

        int indent;

        const int MARGIN = 5;
        const int VERTICAL_GAP = 3;
        const int IMAGE_GAP = 5;

        string category = "";


        public CategorizedListItem(ICategorizableItem item, ImagesList iconImages, int indent, string category)
        {
            this.item = item;
            this.iconImages = iconImages;
            this.category = category;
            helper = new TextPaintHelper();
            this.indent = indent;
            refreshVisuals();
        }

        public ICategorizableItem Item
        {
            get { return item; }
            set { item = value; refreshVisuals(); }
        }

        void refreshVisuals()
        {
            // With no image list the icon is null and its size becomes zero, which drops both the
            // icon and its gap from the text offset.
            image = iconImages != null? iconImages.Images[item.CategorizableItemIconKey] : null;
            imageWidth = image != null ? image.Width : 0;
            imageHeight = image != null ? image.Height : 0;
            buildLines();
        }

        void buildLines()
        {
            helper.Reset();
            helper.AddGap(6);

            string caption = item.CategorizableItemCaption;
            string subCaption = item.CategorizableItemSubCaption;

            if(string.IsNullOrEmpty(caption))
            {
                caption = "-";
            }

            // Text starts after margin, indent and icon: with indent 10 and a 16-pixel icon the
            // offset is 5 + 10 + 16 + 5 = 36, and with no icon it is 15.
            helper.AddLine(MARGIN + indent + imageWidth + (imageWidth > 0 ? IMAGE_GAP : 0), caption, ClientFonts.Tahoma_8pt_Bold, ALMOST_BLACK);
            if (!string.IsNullOrEmpty(subCaption))
            {
                helper.AddLine(MARGIN + indent + imageWidth + (imageWidth > 0 ? IMAGE_GAP : 0), subCaption, ClientFonts.Tahoma_8pt, Color.Gray);
            }

            helper.AddGap(VERTICAL_GAP);
        }

        #region IListboxItem Members

        public int CalculateHeight(Graphics g, int regionWidth)
        {
            int textHeight = helper.CalculateHeight(g, regionWidth - imageWidth);
            // The row is at least the icon height plus the 6-pixel top offset the icon is drawn
            // at, so a 32-pixel icon gives a minimum of 38.
            return Math.Max(imageHeight + 6, textHeight);
        }

        public void PaintTo(Graphics g, Rectangle b, bool selected, bool enabled)
        {
            GraphicsUtils.PaintListItemBackground(g, b, selected, enabled, Color.White, DISABLED_COLOR);
            if (image != null)
            {
                g.DrawImage(image, b.Left + indent + MARGIN, b.Top + 6, imageWidth, imageHeight);
            }
            helper.PaintTo(g, b, selected);
        }


        public bool PassesFilter(string filter)
        {
            // Caption, sub-caption and category are joined with no separator, so a filter can
            // match across their boundaries.
            return Utilities.PassesFilter(filter, item.CategorizableItemCaption + item.CategorizableItemSubCaption + category);
        }

        #endregion
    }
}

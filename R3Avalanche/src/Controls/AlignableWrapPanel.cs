/*
 * Lays out child elements left to right in rows that wrap when the next child would exceed the
 * available width, and aligns each row left, centre or right as a whole. MeasureOverride and
 * ArrangeOverride break rows with the same rule on each child's DesiredSize, so the rows that are
 * arranged match the size that was measured. ArrangeLine places one finished row at a given
 * vertical offset.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace R3.Avalanche.Controls
{
  public class AlignableWrapPanel : Panel
  {
    /// <summary>
    /// Defaults to Left; because it is registered with AffectsArrange, changing it re-runs
    /// arrangement but not measurement, since row breaks do not depend on alignment.
    /// </summary>
    public static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.Register(
      "HorizontalContentAlignment",
      typeof(HorizontalAlignment),
      typeof(AlignableWrapPanel),
      new FrameworkPropertyMetadata(
        HorizontalAlignment.Left,
        FrameworkPropertyMetadataOptions.AffectsArrange));

    public HorizontalAlignment HorizontalContentAlignment
    {
      get { return (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); }
      set { SetValue(HorizontalContentAlignmentProperty, value); }
    }

    /// <summary>
    /// Returns the widest row and the sum of row heights. For example, with a width of 100 and
    /// children 40x10, 40x20 and 40x15, the first two share a row of 80x20 and the third wraps,
    /// giving 80x35. With an infinite width no child ever wraps.
    /// </summary>
    protected override Size MeasureOverride(Size constraint)
    {
      Size curLineSize = new Size();
      Size panelSize = new Size();

      UIElementCollection childrenElementCollummn = InternalChildren;

      for (int i = 0; i < childrenElementCollummn.Count; i++) {
        UIElement child = childrenElementCollummn[i];

        // Flow the element and see how big it is.
        child.Measure(constraint);
        Size sz = child.DesiredSize;

        if ((curLineSize.Width + sz.Width) > constraint.Width) {
          //need to switch to another line
          panelSize.Width = Math.Max(curLineSize.Width, panelSize.Width);
          panelSize.Height += curLineSize.Height;
          curLineSize = sz;

          // A child wider than the whole line gets a row to itself, and the next child starts an
          // empty row.
          if (sz.Width > constraint.Width)  // if the element is wider then a line
          {
            panelSize.Width = Math.Max(sz.Width, panelSize.Width);
            panelSize.Height += sz.Height;
            curLineSize = new Size();
          }
        } else {
          curLineSize.Width += sz.Width;
          curLineSize.Height = Math.Max(sz.Height, curLineSize.Height);
        }
      }

      panelSize.Width = Math.Max(curLineSize.Width, panelSize.Width);
      panelSize.Height += curLineSize.Height;
      return panelSize;
    }

    /// <summary>
    /// Each row takes the height of its tallest child, and rows stack top to bottom. When the very
    /// first child overflows, firstInLine equals i and the first ArrangeLine call places nothing.
    /// </summary>
    protected override Size ArrangeOverride(Size arrangeBounds)
    {
      int firstInLine = 0;
      Size curLineSize = new Size();
      double accumulatedHeight = 0;
      UIElementCollection childrenElementCollummn = InternalChildren;
      for (int i = 0; i < childrenElementCollummn.Count; i++) {
        Size sz = childrenElementCollummn[i].DesiredSize;
        if ((curLineSize.Width + sz.Width) > arrangeBounds.Width) {
          ArrangeLine(accumulatedHeight, curLineSize, arrangeBounds.Width, firstInLine, i);

          accumulatedHeight += curLineSize.Height;
          curLineSize = sz;

          if (sz.Width > arrangeBounds.Width) {
            ArrangeLine(accumulatedHeight, sz, arrangeBounds.Width, i, i + 1);
            accumulatedHeight += sz.Height;
            curLineSize = new Size();
            firstInLine = i + 1;
          } else {
            firstInLine = i;
          }
        } else {
          curLineSize.Width += sz.Width;
          curLineSize.Height = Math.Max(sz.Height, curLineSize.Height);
        }
      }

      // Places the last row that is still open; the check skips it when the final child was an
      // oversized element that already got its own row.
      if (firstInLine < childrenElementCollummn.Count)
        ArrangeLine(accumulatedHeight, curLineSize, arrangeBounds.Width, firstInLine, childrenElementCollummn.Count);

      return arrangeBounds;
    }

    /// <summary>
    /// Arranges the children from start up to, but not including, end. Each child gets its own
    /// desired width and the full row height. With a bounds width of 100 and a row 80 wide, Center
    /// starts at 10 and Right starts at 20.
    /// </summary>
    private void ArrangeLine(double y, Size lineSize, double boundsWidth, int start, int end)
    {
      double startOffSet = 0;

      if (HorizontalContentAlignment == HorizontalAlignment.Center) {
        startOffSet = (boundsWidth - lineSize.Width) / 2;
      } else if (HorizontalContentAlignment == HorizontalAlignment.Right) {
        startOffSet = boundsWidth - lineSize.Width;
      }

      UIElementCollection childrenElementCollummn = InternalChildren;
      for (int i = start; i < end; i++) {
        UIElement child = childrenElementCollummn[i];
        child.Arrange(new Rect(startOffSet, y, child.DesiredSize.Width, lineSize.Height));
        startOffSet += child.DesiredSize.Width;
      }
    }
  }
}

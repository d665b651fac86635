/*
 * Static handlers for owner-drawn ListBox, SmoothListBox and ComboBox items, which hand measuring
 * and painting to the item itself when it implements IListboxItem. Each Measure method sets the
 * item width to the control's width and asks the item for its height at that width. Each Draw
 * method passes the bounds, a selected flag and a focus-rectangle flag taken from the draw state.
 * Items that are not IListboxItem are left untouched, and negative indexes are ignored.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using R3.Avalanche.Types;
using System.Drawing;

namespace R3.Avalanche.Controls
{
	public class PaintingUtils
	{
		public static void MeasureListboxItem( ListBox listbox, MeasureItemEventArgs e )
		{
			// A negative index means there is no item, and indexing Items with it would throw.
			if( e.Index < 0 )
				return;
			var interf = listbox.Items[e.Index] as R3.Avalanche.Types.IListboxItem;
			if( interf != null )
			{
				// The width is set to the whole list box, so the height returned is for full-width
				// layout.
				e.ItemWidth = listbox.Width;
				e.ItemHeight = interf.CalculateHeight(e.Graphics, e.ItemWidth);
			}
		}

		public static void DrawListboxItem( ListBox listbox, DrawItemEventArgs e )
		{
			if( e.Index < 0 )
				return;

			// The ClearType grid-fit hint is set before the item paints, so the item's text is
			// drawn with it.
			e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
			var interf = listbox.Items[e.Index] as R3.Avalanche.Types.IListboxItem;
			if( interf != null )
			{
				var r = e.Bounds;
				var isSelected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
				// The focus-rectangle flag is true unless the Disabled bit is set, whether or not
				// the item has focus.
				var drawFocusRect = !((e.State & DrawItemState.Disabled) == DrawItemState.Disabled);
				interf.PaintTo( e.Graphics, r, isSelected, drawFocusRect );
			}
		}

		/// <summary>
		/// This is the device's horizontal DPI divided by 96, so a 144-DPI display gives 1.5 and a
		/// 96-DPI display gives 1.
		/// </summary>
		public static float FontScalingRatio(Graphics g)
		{
			// http://msdn.microsoft.com/en-us/library/system.drawing.graphics.dpix(v=vs.110).aspx
			//horizontal pixels in logical inch(dpi)
			// 96 refers to the default DPI of window system
			return g.DpiX / 96f;
		}



		/// <summary>
		/// Same logic as the ListBox overload; which overload runs depends on the static type of
		/// the argument.
		/// </summary>
		static public void MeasureListboxItem( SmoothListBox listbox, MeasureItemEventArgs e )
		{
			if( e.Index < 0 )
				return;
			var interf = listbox.Items[e.Index] as R3.Avalanche.Types.IListboxItem;
			if( interf != null )
			{
				e.ItemWidth = listbox.Width;
				e.ItemHeight = interf.CalculateHeight(e.Graphics, e.ItemWidth);
			}
		}

		static public void DrawListboxItem( SmoothListBox listbox, DrawItemEventArgs e )
		{
			if( e.Index < 0 )
				return;

			e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
			var interf = listbox.Items[e.Index] as R3.Avalanche.Types.IListboxItem;
			if( interf != null )
			{
				var r = e.Bounds;
				var isSelected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
				var drawFocusRect = !((e.State & DrawItemState.Disabled) == DrawItemState.Disabled);
				interf.PaintTo( e.Graphics, r, isSelected, drawFocusRect );
			}
		}

		/// <summary>
		/// Same measuring as the list box versions, with the index check written as a guarded block
		/// instead of an early return.
		/// </summary>
		public static void MeasureComboboxItem( ComboBox listbox, MeasureItemEventArgs e )
		{
			if( e.Index >= 0 )
			{
				var interf = listbox.Items[e.Index] as R3.Avalanche.Types.IListboxItem;
				if( interf != null )
				{
					e.ItemWidth = listbox.Width;
					e.ItemHeight = interf.CalculateHeight( e.Graphics, e.ItemWidth );
				}
			}
		}

		public static void DrawComboboxItem( ComboBox listbox, DrawItemEventArgs e )
		{
			if( e.Index >= 0 )
			{
				var interf = listbox.Items[e.Index] as R3.Avalanche.Types.IListboxItem;
				if( interf != null )
				{
					var r = e.Bounds;
					var isSelected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
					var drawFocusRect = !((e.State & DrawItemState.Disabled) == DrawItemState.Disabled);
					interf.PaintTo( e.Graphics, r, isSelected, drawFocusRect );
				}
			}
		}
	}
}

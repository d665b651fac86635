/*
 * Extension methods that turn a bool into a WPF Visibility and test a Visibility for Visible.
 */
using System.Windows;

namespace R3.Avalanche.Controls
{
	public static class BooleanExtensions
	{
		/// <summary>
		/// False gives Collapsed, so the element gives up its layout space.
		/// </summary>
		public static Visibility ToVisibleOrCollapsed( this bool value )
		{
			return value ? Visibility.Visible : Visibility.Collapsed;
		}

		public static Visibility ToVisibleOrHidden( this bool value )
		{
			// False gives Hidden, so the element keeps its layout space but is not drawn.
			return value ? Visibility.Visible : Visibility.Hidden;
		}

		/// <summary>
		/// Both Hidden and Collapsed give false.
		/// </summary>
		public static bool IsVisible(this Visibility value)
		{
			return value == Visibility.Visible;
		}
	}
}

using R3.Avalanche.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using WinForms = System.Windows.Forms;
using Size = System.Windows.Size;
using Point = System.Windows.Point;
using Image = System.Drawing.Image;

namespace R3.Avalanche.Controls
{
	/// <summary>
	/// Extension helpers bridging WinForms and WPF: geometry, image conversion, DPI, hosting,
	/// binding cleanup and tree search.
	/// </summary>
	public static class WpfUtils
	{
		public static Rect ToRect( this Rectangle rectangle )
		{
			return new Rect( new Point( rectangle.X, rectangle.Y ), new Size( rectangle.Width, rectangle.Height ) );
		}

		public static Rectangle ToRectangle( this Rect rect )
		{
			// Each value is cast to int separately, which truncates toward zero, so 10.7 becomes
			// 10 and -0.5 becomes 0.
			return new Rectangle( ( int )rect.X, ( int )rect.Y, ( int )rect.Width, ( int )rect.Height );
		}

		/// <summary>
		/// Position is always scaled through the WindowsUtils DPI functions. Size is scaled only
		/// when applyScalingToSize is true; otherwise the original size is kept.
		/// </summary>
		public static Rect ToVirtualPixelsRect( this Rect rect, bool applyScalingToSize )
		{
			var applyScaleX = ( Func<double, double> )WindowsUtils.ApplyDpiScaleX;
			var applyScaleY = ( Func<double, double> )WindowsUtils.ApplyDpiScaleY;

			var position = new Point( applyScaleX( rect.Left ), applyScaleY( rect.Top ) );
			var size = new Size( applyScaleX( rect.Width ), applyScaleY( rect.Height ) );

			return new Rect( position, applyScalingToSize ? size : rect.Size );
		}
	
		public static ImageSource ConvertWinFormsImageToWPFImage( Image image, int decodePixelWidth = 0 )
		{
            if (image == null)
            {
                return null;
            }

			var memoryStream = new MemoryStream();
			// Saving as PNG keeps the alpha channel across the conversion.
			image.Save( memoryStream, System.Drawing.Imaging.ImageFormat.Png );
			memoryStream.Position = 0;

			var src = new BitmapImage();

			src.BeginInit();
			// OnLoad makes EndInit read the whole stream into memory, so the bitmap does not rely
			// on the stream after this method returns.
			src.CacheOption = BitmapCacheOption.OnLoad;
			
			// A width of zero or less decodes at full size. A positive width alone keeps the
			// aspect ratio, so the height scales with it.
			if ( decodePixelWidth > 0 )
				src.DecodePixelWidth = decodePixelWidth;

			src.StreamSource = memoryStream;

			src.EndInit();
			return src;
		}

		/// <summary>
		/// Returns device pixels per WPF unit on each axis, such as 1.5 by 1.5 at 144 DPI. It
		/// returns 1 by 1 until the element is shown in a presentation source.
		/// </summary>
		public static Size WindowsFontScaleFactor(FrameworkElement wpfControl)
		{
			var source = PresentationSource.FromVisual(wpfControl);
			if (source == null)
			{
				// Element wasn't loaded into a window
				return new Size(1, 1);
			}

			return new Size(
				source.CompositionTarget.TransformToDevice.M11,
				source.CompositionTarget.TransformToDevice.M22
			);
		}

		/// <summary>
		/// Works around a known WPF memory leak bug: http://support.microsoft.com/kb/938416/en.
		/// </summary>
		/// <param name="topLevelVisual"></param>
		public static void ClearAllBindingsIncludingVisualDescendents(DependencyObject topLevelVisual)
		{
			// Only visual children are visited, so elements reachable only through the logical
			// tree keep their bindings.
			BindingOperations.ClearAllBindings(topLevelVisual);

			for (int count = VisualTreeHelper.GetChildrenCount(topLevelVisual), i = 0; i < count; i++)
			{
			    ClearAllBindingsIncludingVisualDescendents(VisualTreeHelper.GetChild(topLevelVisual, i));
			}
		}

		/// <summary>
		/// Returns null when the element is not shown in an HwndSource, or when the control owning
		/// that window is not an ElementHost.
		/// </summary>
		public static WinForms.Integration.ElementHost GetCurrentElementHostParentFor(UIElement uiElement)
		{
			var hwndSource = PresentationSource.FromVisual(uiElement) as HwndSource;
			if (hwndSource != null)
			{
				return WinForms.Control.FromChildHandle(hwndSource.Handle) as WinForms.Integration.ElementHost;
			}

			return null;
		}


		/// <summary>
		/// This is a lazy, depth-first, pre-order search. A match is yielded and its subtree is
		/// still searched, so nested matches follow their ancestor. Null input yields nothing.
		/// </summary>
		public static IEnumerable<T> FindVisualChildren<T>( this DependencyObject depObj ) where T : DependencyObject
		{
			if( depObj != null )
			{
				for( int i = 0; i < VisualTreeHelper.GetChildrenCount( depObj ); i++ )
				{
					DependencyObject child = VisualTreeHelper.GetChild( depObj, i );
					if( child != null && child is T )
					{
						yield return ( T )child;
					}

					foreach( T childOfChild in FindVisualChildren<T>( child ) )
					{
						yield return childOfChild;
					}

				}
			}
		}

		public static IEnumerable<T> FindLogicalChildren<T>( this DependencyObject depObj ) where T : DependencyObject
		{
			if( depObj != null )
			{
				// Logical children can be plain objects such as strings. They are tested against
				// T, but only DependencyObjects are searched further.
				foreach( object child in LogicalTreeHelper.GetChildren( depObj ) )
				{
					if( child != null && child is T )
					{
						yield return ( T )child;
					}

					if( child is DependencyObject )
					{
						foreach( T childOfChild in FindLogicalChildren<T>( child as DependencyObject ) )
						{
							yield return childOfChild;
						}
					}

				}
			}
		}

		#region Soon to become obsolete - will exist only to aid in refactoring

		/// <summary>
		/// A dictionary from Wpf elements to Winforms parents
		/// </summary>
		private static readonly Dictionary<UIElement, WinForms.Control> _winFormsParents = new Dictionary<UIElement, WinForms.Control>();

		/// <summary>
		/// A dictionary from Wpf elements to ElementHosts
		/// </summary>
		private static readonly Dictionary<UIElement, WinForms.Integration.ElementHost> _winFormsHosts = new Dictionary<UIElement, WinForms.Integration.ElementHost>();

		/// <summary>
		/// Returns the Winforms element that corresponds to a Wpf element's parent.
		/// Null if the wpf element has no winforms parent.
		/// </summary>
		public static WinForms.Control GetWinFormsParent(this UIElement wpfElement)
		{
			// Returns null for elements that were never registered or that have been detached with
			// a null parent.
			if (_winFormsParents.ContainsKey(wpfElement) == false)
			{
				return null;
			}
			return _winFormsParents[wpfElement];
		}

		/// <summary>
		/// Sets a Winforms parent for a Wpf control - handle with care.  If a Wpf element is removed from 
		/// the wpf visual hierarchy the element host parent is not disposed or removed.  An ElementHost
		/// must be disposed when its last child is removed from the visual hierarchy.
		/// </summary>
		public static void SetWinFormsParent(this UIElement wpfElement, WinForms.Control winFormsParent)
		{
			// Keys are added to and removed from both dictionaries together, so a key found in
			// _winFormsParents is also in _winFormsHosts.
			if (winFormsParent == null)
			{
				if (_winFormsParents.ContainsKey(wpfElement))
				{
					// The child is cleared before Dispose so the WPF element is released from the
					// host and can be given a new parent later.
					_winFormsHosts[wpfElement].Child=null;
					_winFormsHosts[wpfElement].Dispose();
					_winFormsHosts.Remove(wpfElement);
					_winFormsParents.Remove(wpfElement);
				}
			}
			else
			{
				if (_winFormsHosts.ContainsKey(wpfElement))
				{
					// An existing host is moved to the new parent rather than recreated, so the
					// element keeps its host.
					_winFormsHosts[wpfElement].Parent = winFormsParent;
					_winFormsParents[wpfElement] = winFormsParent;
				}
				else
				{
					_winFormsParents[wpfElement] = winFormsParent;
                    _winFormsHosts[wpfElement] = new WinForms.Integration.ElementHost();
					_winFormsHosts[wpfElement].Dock = WinForms.DockStyle.Fill;
					_winFormsHosts[wpfElement].Parent = winFormsParent;
					// The host fills its parent and is attached to it before the WPF child is set.
					_winFormsHosts[wpfElement].Child = wpfElement;
				}
			}
		}

		#endregion

		/// <summary>
		/// This is a bit of a cheap hack to work around data binding problems we currently have... currently I
		/// think WPF defers data binding, so if you have a command button that needs to bind to (say) whether or
		/// not a file dialog is valid at the current moment, it will often give you a 'stale' result unless you
		/// make a call like this before you get the result.  This is similar to the HTML DOM trick of appending
		/// stuff to the page's HEAD element to 'break off' out-of-order events.
		/// </summary>
		public static void WaitForBindingsToComplete()
		{
			Dispatcher.CurrentDispatcher.Invoke( DispatcherPriority.Background, new Action( () => { } ) );
		}

		public static void MoveFocusToNextControl()
		{
			var fNext = new TraversalRequest( FocusNavigationDirection.Next );

			// This is null when focus is on nothing or on a non-UIElement, and then focus does not
			// move.
			var currentlyFocused = Keyboard.FocusedElement as UIElement;

			if( currentlyFocused != null )
			{
				currentlyFocused.MoveFocus( fNext );
			}
		}

		public static string ToHexString( this System.Windows.Media.Color c, bool includeHashSymbol = false )
		{
			// Alpha is dropped. For example, R=16, G=32, B=255 with the hash symbol gives
			// "#1020FF".
			return ( includeHashSymbol ? "#" : "" )+c.R.ToString( "X2" )+c.G.ToString( "X2" )+c.B.ToString( "X2" );
		}

		//See http://connect.microsoft.com/VisualStudio/feedback/details/572167/wpf-bitmaptransformer-c-error-after-importing-png-picture-and-use-converter-to-rotate-the-picture
		//For notes on bug that this fixes
		public static void ForceWpfSoftwareRenderingForElementHost(WinForms.Integration.ElementHost control)
		{
			// Only the composition target of this handle is switched. If no HwndSource wraps the
			// handle, the call does nothing.
			var compositionTarget = HwndSource.FromHwnd(control.Handle)?.CompositionTarget;
            if ( compositionTarget!=null)
                compositionTarget.RenderMode = RenderMode.SoftwareOnly;
		}
	}
}

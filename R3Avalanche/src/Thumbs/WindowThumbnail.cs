/*
 * Shows a live Desktop Window Manager thumbnail of another window inside a WPF layout.
 * WindowThumbnail is the WPF element: when it loads, it finds the outermost native window that
 * hosts it and its own bounds within the top-level visual, then hands both to a
 * WindowThumbnailViewModel. The view model owns the DWM thumbnail handle, registers it when a
 * source window handle is set, and pushes the destination rectangle to DWM whenever bounds change.
 * A source handle set before loading is held on the control and applied once the view model
 * exists, and unloading unregisters the thumbnail.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace Thumbs
{
    public class WindowThumbnail : Canvas
    {
        /// <summary>
        /// Win32 GetParent; returns zero once the top of the window chain is reached.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetParent(IntPtr hwnd);

        WindowThumbnailViewModel _viewModel;
        private IntPtr _sourceWindowHandle = IntPtr.Zero;
        private IntPtr _parentWindowHandle;
        private FrameworkElement _topLevelParent;

        public WindowThumbnail()
        {
            Loaded += (s, e) =>
            {
                var parentHandle = ((HwndSource)PresentationSource.FromVisual(this)).Handle;
                _parentWindowHandle = parentHandle;

                // Walks up the native parent chain and keeps the last non-zero handle, so the
                // thumbnail is drawn into the outermost window.
                while (parentHandle != IntPtr.Zero)
                {
                    parentHandle = GetParent(parentHandle);
                    if (parentHandle != IntPtr.Zero)
                    {
                        _parentWindowHandle = parentHandle;
                    }
                }

                _topLevelParent = FindTopLevelParent(this);
                var placeOnTargetWindow = this.GetBoundsWithin(_topLevelParent);
                _viewModel = new WindowThumbnailViewModel();
                // The target window must be set before the source handle, because registering a
                // thumbnail uses the target handle.
                _viewModel.SetTargetWindow(_parentWindowHandle, placeOnTargetWindow);
                _viewModel.SourceWindowHandle = _sourceWindowHandle;
            };

            // Nulling _topLevelParent makes the SizeChanged and NotifyMoved guards skip the
            // disposed view model.
            Unloaded += (s, e) =>
            {
                _viewModel.Dispose();
                _viewModel = null;
                _topLevelParent = null;
            };

            SizeChanged += (s, e) =>
            {
                if (_topLevelParent != null)
                {
                    _viewModel.UpdateTargetBounds(this.GetBoundsWithin(_topLevelParent));
                }
            };
        }

        /// <summary>
        /// Moving the element without resizing it raises no SizeChanged, so callers use this to
        /// keep the thumbnail in place.
        /// </summary>
        public void NotifyMoved()
        {
            if (_topLevelParent != null)
            {
                _viewModel.UpdateTargetBounds(this.GetBoundsWithin(_topLevelParent));
            }
        }

        public IntPtr SourceWindowHandle
        {
            // Before Loaded and after Unloaded there is no view model, so the locally stored
            // handle is returned.
            get { return _viewModel != null ? _viewModel.SourceWindowHandle : _sourceWindowHandle; }
            set
            {
                _sourceWindowHandle = value;

                if (_viewModel != null)
                {
                    _viewModel.SourceWindowHandle = value;
                }
            }
        }

        /// <summary>
        /// Climbs the visual tree recursively and stops at the first parent that is missing or not
        /// a FrameworkElement, returning the element reached.
        /// </summary>
        public static FrameworkElement FindTopLevelParent(FrameworkElement child)
        {
            var next = VisualTreeHelper.GetParent(child) as FrameworkElement;
            if (next != null)
            {
                return FindTopLevelParent(next);
            }
            return child;
        }
    }

    public class WindowThumbnailViewModel
    {
        private IntPtr _sourceWindowHandle = IntPtr.Zero;

        private IntPtr _targetWindowHandle;
        private IntPtr _thumbHandle;
        private Rect _targetWindowRegion;

        public IntPtr SourceWindowHandle
        {
            get { return _sourceWindowHandle; }
            set
            {
                // Must unreg the thumb first, otherwise we'll just 
                // re-use the handle without changing the thumbnail
                if (_thumbHandle != IntPtr.Zero)
                {
                    DWMApi.DwmUnregisterThumbnail(_thumbHandle);
                }

                // Setting it to IntPtr.Zero is a no-op, but lets us clear the thumbnail by
                // destroying the old and not creating a new
                if (value == IntPtr.Zero)
                {
                    return;
                }

                _sourceWindowHandle = value;
                var hr = DWMApi.DwmRegisterThumbnail(
                    _targetWindowHandle,
                    _sourceWindowHandle,
                    out _thumbHandle);

                // A result of zero is S_OK; on failure no properties are pushed.
                if (hr == 0)
                {
                    updateThumbnail();
                }
            }
        }

        public void SetTargetWindow(IntPtr displayWindow, Rect boundsWithinWindow)
        {
            _targetWindowHandle = displayWindow;
            _targetWindowRegion = boundsWithinWindow;
            // Before a source is registered this only stores the values, because updateThumbnail
            // returns while no thumbnail handle exists.
            updateThumbnail();
        }

        public void UpdateTargetBounds(Rect newBoundsWithinTargetWindow)
        {
            _targetWindowRegion = newBoundsWithinTargetWindow;
            updateThumbnail();
        }

        public void Dispose()
        {
            if (_thumbHandle != IntPtr.Zero)
            {
                DWMApi.DwmUnregisterThumbnail(_thumbHandle);
                _thumbHandle = IntPtr.Zero;
            }
        }

        private void updateThumbnail()
        {
            // Nothing is registered yet, so there is nothing to update.
            if (_thumbHandle == IntPtr.Zero)
            {
                return;
            }

            PSIZE size;
            DWMApi.DwmQueryThumbnailSourceSize(_thumbHandle, out size);

            var props = new DWM_THUMBNAIL_PROPERTIES
            {
                fVisible = true,
                dwFlags = (int) (DWM_TNP.VISIBLE | DWM_TNP.RECTDESTINATION | DWM_TNP.OPACITY),
                opacity = 255,
                rcDestination = _targetWindowRegion
            };

            // If the source window is smaller than the destination
            // region rectangle, then use the width and height of the
            // source window for the destination rectangle.
            if (size.x < _targetWindowRegion.Width)
            {
                // Example: region (0,0,400,300) and source size 200x500 give Right = 200 and leave
                // Bottom at 300, so the thumbnail is never stretched beyond the source size.
                props.rcDestination.Right = props.rcDestination.Left + size.x;
            }
            if (size.y < _targetWindowRegion.Height)
            {
                props.rcDestination.Bottom = props.rcDestination.Top + size.y;
            }

            DWMApi.DwmUpdateThumbnailProperties(_thumbHandle, ref props);
        }
    }

    public static class RectExtensions
    {
        /// <summary>
        /// Converts the element's origin to screen coordinates and back into the top-level view's
        /// coordinates, then truncates to whole units. Example: relative point (10.7, 20.2) with
        /// size 100.9x50.5 gives (10, 20, 110, 70). A null view gives an empty rectangle.
        /// </summary>
        public static Rect GetBoundsWithin(this FrameworkElement visual, FrameworkElement topLevelView)
        {
            if (topLevelView == null)
            {
                return new Rect(0, 0, 0, 0);
            }
            var location = visual.PointToScreen(new Point(0, 0));
            var relative = topLevelView.PointFromScreen(location);
            return new Rect(
                (int) relative.X, (int) relative.Y, // x,y
                (int) relative.X + (int) visual.ActualWidth, (int) relative.Y + (int) visual.ActualHeight);
        }
    }

    /// <summary>
    /// Declared in this namespace, so plain Rect here refers to this integer left/top/right/bottom
    /// struct, not System.Windows.Rect, and it is the type assigned to the DWM destination
    /// rectangle.
    /// </summary>
    public struct Rect
    {
        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        /// <summary>
        /// Casting truncates each edge toward zero, so fractional coordinates lose their fraction.
        /// </summary>
        public Rect(System.Windows.Rect r)
        {
            Left = (int) r.Left;
            Top = (int) r.Top;
            Right = (int) r.Right;
            Bottom = (int) r.Bottom;
        }

        public int Left, Top, Right, Bottom;

        public int Width
        {
            get { return Right - Left; }
        }

        public int Height
        {
            get { return Bottom - Top; }
        }
    }
}

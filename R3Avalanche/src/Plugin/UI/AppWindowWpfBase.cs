/*
 * Wraps a WPF window so it can be driven through IAppWindow in the same way as a WinForms-based
 * window. Once the WPF source is initialized, a nested NativeWindow subclasses the same HWND. It
 * passes every Win32 message to the managed listeners held by the outer window, and a listener can
 * mark a message handled to skip default processing. WindowState changes reach the same listeners
 * as synthetic WM_SYSCOMMAND messages. A hidden WinForms Form created on the window's thread
 * supplies ISynchronizeInvoke marshalling, and the nested class sponsors its own remoting lease by
 * deferring to the outer Sponsor. A second listener list receives activation, caption, closed and
 * disposed notifications, and both lists share one lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Remoting.Lifetime;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

using R3.Avalanche.Core;
using R3.Avalanche.Windows;
using R3.Avalanche.Utils;
using R3.Avalanche.Plugin.Utils;
using System.Drawing;
using System.Runtime.InteropServices;
using R3.Avalanche.Types;

namespace R3.Avalanche.Plugin.UI
{
	/// <summary>
	/// The WPF-based Avalanche window
	/// </summary>
	/// <remarks>
	/// Note that due to the (current) restriction in Avalanche User function development
	/// that UserFunctions cannot make use of third-party assemblies, this class is
	/// intentionally declared within the API assembly (i.e. NOT in the plugin assembly)
	/// so that assembly file-distribution is unaffected.
	/// </remarks>
	public class AppWindowWpfBase : Window, IAppWindow
	{
		/// <summary>
		/// A win-forms form that serves both (1) for NativeWindow support (simplified win-message handling)
		/// and (2) for invokation support.
		/// </summary>
		[SuppressMessage("ReSharper", "InconsistentNaming")]
		public class AppWindowWpfNative : System.Windows.Forms.NativeWindow, IDisposable, ISponsor, IManagedForm, ISynchronizeInvoke
		{
			/// <summary>
			/// Outer window whose HWND this object subclasses and whose listeners receive every
			/// message; set once in the constructor.
			/// </summary>
			private AppWindowWpfBase parent;

			public System.Windows.Forms.Form Invoker { get; private set; }
			/// <summary>
			/// Hides NativeWindow.Handle so callers, and the AssignHandle call in the constructor,
			/// get the outer window's HWND, which is only set in OnSourceInitialized.
			/// </summary>
			public new IntPtr Handle { get { return parent.Handle; } }

			/// <summary>
			/// Set when the remoting lease is created; Renewal measures the grace period for a
			/// missing Sponsor from this moment. Stays MinValue until then.
			/// </summary>
			private DateTime initializeTimestamp = DateTime.MinValue;

			/// <summary>
			/// Invoker's handle is created on the calling thread, which becomes the thread that
			/// Invoke and BeginInvoke marshal to. OnSourceInitialized calls this on the window's
			/// own thread. AssignHandle then routes the parent HWND's messages through WndProc
			/// below.
			/// </summary>
			public AppWindowWpfNative(AppWindowWpfBase parent)
			{
				this.parent = parent;
				Invoker = new System.Windows.Forms.Form();
				var dummy = Invoker.Handle; // <-- force creation of the Win32 window handle (i.e. needed currently for ISynchronized.Invoke method response)
				this.AssignHandle(this.Handle);
			}

			/// <summary>
			/// Setting Invoker to null is what IsDisposed reports. ReleaseHandle then restores the
			/// HWND's previous window procedure, so messages stop reaching the listeners. A second
			/// call skips the Invoker step.
			/// </summary>
			public void Dispose()
			{
				if (Invoker != null) {
					Invoker.Dispose();
					Invoker = null;
				}
				ReleaseHandle();
			}

			/// <summary>
			/// Each message goes to every managed listener first. Default handling runs only if
			/// none of them set isHandled to true, so a listener can swallow a message entirely.
			/// </summary>
			protected override void WndProc(ref System.Windows.Forms.Message m)
			{
				bool isHandled = false;
				var data = WindowMessageData.FromMessage(ref m);
				parent.fireWndProcEvent(ref data, ref isHandled);

				if (!isHandled) base.WndProc(ref m);
			}

			#region Haven't needed!

			public bool IsDisposed { get { return Invoker == null; } }

			/// <summary>
			/// WPF positions are doubles and the casts truncate, so a Left of 10.7 reads as 10.
			/// </summary>
			public System.Drawing.Point Location {
				get { return new System.Drawing.Point((int)parent.Left, (int)parent.Top); }
				set {
					parent.Left = value.X;
					parent.Top = value.Y;
				}
			}

			public System.Drawing.Size Size {
				get { return new System.Drawing.Size((int)parent.Width, (int)parent.Height); }
				set {
					parent.Width = value.Width;
					parent.Height = value.Height;
				}
			}

			public int Width { get { return Size.Width; } }
			public int Height { get { return Size.Height; } }
			public int Left { get { return Location.X; } }
			public int Top { get { return Location.Y; } }
			/// <summary>
			/// Right and Bottom add size to position; for example, Left 100 and Width 250 give a
			/// Right of 350.
			/// </summary>
			public int Right { get { return Location.X + Size.Width; } }
			public int Bottom { get { return Location.Y + Size.Height; } }

			public void SetBounds(int x, int y, int width, int height)
			{
				parent.SetBounds(x, y, width, height);
			}

			public void AttachWndProcEventListener(IManagedWindowEventListener listener)
			{
				parent.AttachWndProcEventListener(listener);
			}

			public void DetachWndProcEventListener(IManagedWindowEventListener listener)
			{
				parent.DetachWndProcEventListener(listener);
			}


			#endregion

			#region Window State control

			/// <summary>
			/// Holds the state being applied while updateWindowState runs. A listener that sets the
			/// same state again in response returns at once instead of re-entering.
			/// </summary>
			private System.Windows.Forms.FormWindowState? updatingWindowState;

			public System.Windows.Forms.FormWindowState WindowState
			{
				get { return convert2FormState(parent.internalWindowState); }
				set {
					if (updatingWindowState.HasValue && updatingWindowState.Value == value) return;

					try {
						updatingWindowState = value;
						updateWindowState(value); // <-- will respond by firing window state events
					} finally {
						// Cleared in finally so that an exception from a listener does not leave
						// later sets of that state blocked.
						updatingWindowState = null;
					}
				}
			}

			/// <summary>
			/// Listeners receive a synthetic WM_SYSCOMMAND with the matching SC_ command in wParam
			/// before the WPF state actually changes. The message is not sent to the real window,
			/// and whatever listeners put in isHandled is ignored.
			/// </summary>
			private void updateWindowState(System.Windows.Forms.FormWindowState value)
			{
				const int WM_SYSCOMMAND = 0x0112;
				const int SC_MAXIMIZE = 0xF030;
				const int SC_MINIMIZE = 0xF020;
				const int SC_RESTORE = 0xF120;
				{
					if (value == System.Windows.Forms.FormWindowState.Maximized) {
						bool dummyResult = false;
						var data = new WindowMessageData(WM_SYSCOMMAND, new IntPtr(SC_MAXIMIZE), IntPtr.Zero);
						parent.fireWndProcEvent(ref data, ref dummyResult);
					} else if (value == System.Windows.Forms.FormWindowState.Minimized) {
						bool dummyResult = false;
						var data = new WindowMessageData(WM_SYSCOMMAND, new IntPtr(SC_MINIMIZE), IntPtr.Zero);
						parent.fireWndProcEvent(ref data, ref dummyResult);
					} else if (value == System.Windows.Forms.FormWindowState.Normal) {
						// Notify the window that it should restore, just internally (before we try to normalize it
						// since it won't respond to saying it should change state when it is already in the same state
						bool dummyResult = false;
						var data = new WindowMessageData(WM_SYSCOMMAND, new IntPtr(SC_RESTORE), IntPtr.Zero);
						parent.fireWndProcEvent(ref data, ref dummyResult);
					}

					// Applied for every value after the notification. An undefined FormWindowState
					// reaches this point without any message and then throws in
					// convert2WindowState.
					parent.internalWindowState = convert2WindowState(value);
				}
			}

			/// <summary>
			/// One-to-one mapping between the WPF and WinForms state enums; any other value throws
			/// ArgumentOutOfRangeException.
			/// </summary>
			private static System.Windows.Forms.FormWindowState convert2FormState(System.Windows.WindowState state)
			{
				switch (state) {
					case System.Windows.WindowState.Normal:
						return System.Windows.Forms.FormWindowState.Normal;
					case System.Windows.WindowState.Minimized:
						return System.Windows.Forms.FormWindowState.Minimized;
					case System.Windows.WindowState.Maximized:
						return System.Windows.Forms.FormWindowState.Maximized;
					default:
						throw new ArgumentOutOfRangeException("state");
				}
			}

			private static System.Windows.WindowState convert2WindowState(System.Windows.Forms.FormWindowState state)
			{
				switch (state) {
					case System.Windows.Forms.FormWindowState.Normal:
						return System.Windows.WindowState.Normal;
					case System.Windows.Forms.FormWindowState.Minimized:
						return System.Windows.WindowState.Minimized;
					case System.Windows.Forms.FormWindowState.Maximized:
						return System.Windows.WindowState.Maximized;
					default:
						throw new ArgumentOutOfRangeException("state");
				}
			}

			#endregion

			#region ISponsor Provider

			/// <summary>
			/// Creates this object's remoting lease and starts the grace timer. Lease times are set
			/// only while the lease is still Initial, because they cannot be changed after that.
			/// Registering this object as sponsor makes the lease call Renewal when it is about to
			/// expire.
			/// </summary>
			public override object InitializeLifetimeService()
			{
				initializeTimestamp = DateTime.UtcNow;

				var lease = (ILease)base.InitializeLifetimeService();
				if (lease.CurrentState == LeaseState.Initial) {
					lease.InitialLeaseTime = SponsoredMarshalByRefObject.DEFAULT_RENEWAL;
					lease.RenewOnCallTime = SponsoredMarshalByRefObject.DEFAULT_RENEWAL;
				}
				lease.Register(this);

				return lease;
			}

			public ISponsor Sponsor { get { return parent.Sponsor; } }

			/// <summary>
			/// Returns how long to extend the lease. When the outer Sponsor is set, the decision is
			/// delegated to it. Without one, INITIALISATION_TIMEOUT is granted on each call until
			/// that much time has passed since InitializeLifetimeService. After that, and on any
			/// exception, the exception is written to the console, DebugUtils.DebuggerBreak is
			/// called, and zero is returned, which lets the lease expire.
			/// </summary>
			public TimeSpan Renewal(ILease lease)
			{
				try {
					var sponsor = Sponsor;
					if (sponsor == null) {
						var dummy = GetType().Name;
						// If the object becomes initialized (i.e. non-null) then we will delegate all requests to our sponsor. Until this time, allow immediate lease renewals
						if (DateTime.UtcNow - initializeTimestamp >= SponsoredMarshalByRefObject.INITIALISATION_TIMEOUT) {
							DebugUtils.DebuggerBreak();
							throw new ArgumentException("Sponsor hasn't been set after INITIALISATION_TIMEOUT. This could be an indication of programming error.");
						} else {
							return SponsoredMarshalByRefObject.INITIALISATION_TIMEOUT;
						}
					} else {
						return sponsor.Renewal(lease);
					}
				}
				catch (Exception e) {
					Console.WriteLine(e);
					DebugUtils.DebuggerBreak();
				}

				// default not to renew
				return default(TimeSpan);
			}

			#endregion

			#region ISynchronizeInvoke implementation (delegates to Invoker)

			/// <summary>
			/// These members forward to Invoker and are usable only until Dispose sets it to null.
			/// </summary>
			public IAsyncResult BeginInvoke(Delegate method, object[] args)
			{
				return Invoker.BeginInvoke(method, args);
			}

			public object EndInvoke(IAsyncResult result)
			{
				return Invoker.EndInvoke(result);
			}

			public object Invoke(Delegate method, object[] args)
			{
				return Invoker.Invoke(method, args);
			}

			public bool InvokeRequired { get { return Invoker.InvokeRequired; } }

			#endregion
		}

		/// <summary>
		/// Created in OnSourceInitialized, the first point at which the WPF window has an HWND to
		/// read.
		/// </summary>
		private WindowInteropHelper windowInteropHelper;
		/// <summary>
		/// Null before OnSourceInitialized and after Dispose; the Attach, Detach, WindowState and
		/// icon code check for null first.
		/// </summary>
		public AppWindowWpfNative NativeWindow { get; private set; }

		/// <summary>
		/// Receives activation, caption, closed and disposed notifications; kept apart from the
		/// message listeners but guarded by the same sync lock.
		/// </summary>
		private List<IAppWindowEventListener> windowEventListeners = new List<IAppWindowEventListener>();
		/// <summary>
		/// Guards both listener lists and the deferred registration done in OnSourceInitialized.
		/// </summary>
		private object sync = new object();

		/// <summary>
		/// UniqueWindowId is a fresh GUID string for each instance.
		/// </summary>
		public AppWindowWpfBase()
		{
			UniqueWindowId = System.Guid.NewGuid().ToString();

			Activated += AppWindowWpfBase_Activated;
			this.Loaded += AppWindowWpfBase_Loaded;
		}

		/// <summary>
		/// Once the window has loaded, listeners receive one synthetic WM_EXITSIZEMOVE, the message
		/// that normally ends a user move or resize; nothing is sent to the real window.
		/// </summary>
		private void AppWindowWpfBase_Loaded(object sender, RoutedEventArgs e)
		{
			// FIX to synchronize with the original Form-based window implementations!
			const int WM_EXITSIZEMOVE = 0x0232;
			bool dummyResult = false;
			var data = new WindowMessageData(WM_EXITSIZEMOVE, IntPtr.Zero, IntPtr.Zero);
			fireWndProcEvent(ref data, ref dummyResult);
		}

		private void AppWindowWpfBase_Activated(object sender, EventArgs e)
		{
			fireAppWindowEvent(listener => listener.HandleWindowActivated(this));
		}

		/// <summary>
		/// The HWND exists from here on, so Handle is captured and the native wrapper built before
		/// the base call. Listeners attached earlier, while NativeWindow was null, are registered
		/// with the form only at the end.
		/// </summary>
		protected override void OnSourceInitialized(EventArgs e)
		{
			this.windowInteropHelper = new WindowInteropHelper(this);
			Handle = windowInteropHelper.Handle;

			NativeWindow = new AppWindowWpfNative(this);

			base.OnSourceInitialized(e);

			lock (sync) {
				foreach (var handler in managedEventlisteners) handler.RegisterForm(NativeWindow);
			}
		}

		/// <summary>
		/// Closed listeners are notified before Dispose, so NativeWindow is still set while they
		/// run; Dispose then sends the disposed notification.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);

			fireAppWindowEvent(listener => listener.HandleWindowClosed(this));
			Dispose();
		}

		// Control using WindowState's property-setter to hold a form-state, just to be consistent with the other assumptions
		private System.Windows.WindowState internalWindowState { get { return base.WindowState; } set { base.WindowState = value; } }

		#region Win Message handler event management (Two;NativeWindow and managed (i.e. WPF))

		// Fire managed handlers through the 'AppWindowWpfNative' NativeWindow,
		// whilst fire NativeWindow handlers through the 'AppWindowWpfBase'
		private List<IManagedWindowEventListener> managedEventlisteners = new List<IManagedWindowEventListener>();

		/// <summary>
		/// A null listener is ignored. Before OnSourceInitialized the listener is only stored, and
		/// it is registered once the HWND appears. The list allows duplicates, so attaching the
		/// same listener twice delivers each message to it twice.
		/// </summary>
		public void AttachWndProcEventListener(IManagedWindowEventListener listener)
		{
			if (listener == null) return;

			lock (sync) {
				// For some reason NativeWindow is null we will hold off registering until window has inited
				if (NativeWindow != null) listener.RegisterForm(NativeWindow);
				managedEventlisteners.Add(listener);
			}
		}

		/// <summary>
		/// Removes one occurrence and unregisters only while the native window still exists; after
		/// Dispose the listener is just dropped from the list.
		/// </summary>
		public void DetachWndProcEventListener(IManagedWindowEventListener listener)
		{
			if (listener == null) return;

			lock (sync) {
				managedEventlisteners.Remove(listener);
				if (NativeWindow != null) listener.UnregisterForm(NativeWindow);
			}
		}

		/// <summary>
		/// Listeners are copied under the lock and called outside it, so a handler may attach or
		/// detach listeners without disturbing the loop. isHandled is shared: every listener is
		/// called even after one sets it, and each one sees the result left by earlier listeners.
		/// With no listeners the method returns at once and leaves isHandled untouched.
		/// </summary>
		private void fireWndProcEvent(ref WindowMessageData message, ref bool isHandled)
		{
			List<IManagedWindowEventListener> listeners;

			lock (sync) {
				if (managedEventlisteners.Count == 0) return;
				listeners = new List<IManagedWindowEventListener>(managedEventlisteners);
			}

			foreach (var listener in listeners) {
				listener.HandleWndProcEvent(NativeWindow, ref message, ref isHandled);
			}
		}

		#endregion

		#region IDisposable members

		/// <summary>
		/// Releases the subclassed HWND only once, but the disposed notification fires on every
		/// call, including the one made from OnClosed.
		/// </summary>
		public void Dispose()
		{
			if (NativeWindow != null) {
				NativeWindow.Dispose();
				NativeWindow = null;
			}

			fireAppWindowEvent(listener => listener.HandleWindowDisposed(this));
		}

		#endregion

		#region IAppWindow members

		public string UniqueWindowId { get; private set; }
		public IntPtr Handle { get; private set; }
		public virtual int TaskID { get; set; }

		/// <summary>
		/// Both sizes return the same cached image.
		/// </summary>
		public Image IconImageSmall { get { return getIconImage(); } }
		public Image IconImageMedium { get { return getIconImage(); } }

		/// <summary>
		/// Fallback used when there is no native window or no WPF Icon.
		/// </summary>
		private static readonly Bitmap DEFAULT_ICON = Properties.Resources.AvalancheLogo16x16;
		private Image iconImage;

		/// <summary>
		/// Caches the first result, including DEFAULT_ICON. An icon read before
		/// OnSourceInitialized, or while Icon is unset, therefore stays the default for the rest of
		/// this instance's life.
		/// </summary>
		private Image getIconImage()
		{
			if (iconImage == null) {
				iconImage = generateIconImage();
			}
			return iconImage;
		}

		/// <summary>
		/// When called off the window's thread, it re-runs itself synchronously on Invoker's thread
		/// through Invoke and returns what that run produced; result starts as DEFAULT_ICON. On the
		/// right thread it converts the WPF Icon, which must be a BitmapSource for the cast to
		/// succeed.
		/// </summary>
		private Image generateIconImage()
		{
			// Ensure this runs on the correct thread, but don't let it recalculate each time
			var instance = NativeWindow;
			if (instance != null) {
				if (instance.Invoker.InvokeRequired) {
					Image result = DEFAULT_ICON;
					Action action = () => result = generateIconImage();
					instance.Invoker.Invoke(action);
					return result;
				} else {
					return Icon == null ? DEFAULT_ICON : R3.Avalanche.Plugin.Utils.GraphicsUtils.BitmapSourceToImage((BitmapSource)Icon);
				}
			} else {
				return DEFAULT_ICON;
			}
		}

		/// <summary>
		/// Only the VerySoon proximity has an effect. The window is minimized through the native
		/// state path, so listeners see SC_MINIMIZE, and input is disabled.
		/// </summary>
		public virtual void HandleShuttingDownWarning(ExerciseEndingProximity proximity)
		{
			if (proximity == ExerciseEndingProximity.VerySoon) {
				WindowState = System.Windows.Forms.FormWindowState.Minimized;
				Enabled = false;
			}
		}

		public virtual void BringToFront()
		{
			Activate();
		}

		/// <summary>
		/// Win32 SetWindowPos insert-after handles and flag values, exposed as public constants.
		/// </summary>
		public const int HWND_TOP = 0;
		public const int HWND_TOPMOST = -1;
		public const int HWND_BOTTOM = 1;
		public const int SWP_NOSIZE = 0x0001;
		public const int SWP_NOMOVE = 0x0002;
		public const int SWP_NOACTIVATE = 0x0010;
		public const int SWP_SHOWWINDOW = 0x0040;
		public const int SWP_NOZORDER = 0x0004;    /* Retains the current Z order (ignores the hWndInsertAfter parameter). */
		public const int SWP_DRAWFRAME = 0x0020;    /* Draws a frame (defined in the window's class description) around the window. */
		public const int SWP_ASYNCWINDOWPOS = 0x4000;      /* If the calling thread and the thread that owns the window are attached to different input queues, the system posts the request to the thread that owns the window. This prevents the calling thread from blocking its execution while other threads process the request. */

		public virtual void SendToBack()
		{
			sendToBack(Handle);
		}

		[SuppressMessage("ReSharper", "InconsistentNaming")]
		[DllImport("user32.dll")]
		static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);
		/// <summary>
		/// Moves the window to the bottom of the z-order. The flags keep position, size and
		/// activation unchanged, so the zero coordinates are ignored, and the bool result is
		/// discarded.
		/// </summary>
		private void sendToBack(IntPtr handle)
		{
			SetWindowPos(handle, (IntPtr)HWND_BOTTOM, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE);
		}

		public virtual void MakeActiveAndVisible()
		{
			makeWindowActiveAndVisible();
		}

		/// <summary>
		/// Setting the caption updates the WPF Title and then notifies the window event listeners.
		/// </summary>
		public virtual string WindowCaption
		{
			get { return Title; }
			set {
				Title = value;
				fireAppWindowEvent(listener => listener.HandleWindowCaptionChanged(this));
			}
		}

		/// <summary>
		/// Shows the window and restores it only when minimized, so a maximized window stays
		/// maximized; then activates it.
		/// </summary>
		private void makeWindowActiveAndVisible()
		{
			Show();
			if (WindowState == System.Windows.Forms.FormWindowState.Minimized) WindowState = System.Windows.Forms.FormWindowState.Normal;
			Activate();
		}

		void IAppWindow.Show()
		{
			Show();
		}

		void IAppWindow.Close()
		{
			Close();
		}

		public virtual bool Visible { get { return this.Visibility == Visibility.Visible; } }
		/// <summary>
		/// Hides Window.WindowState with the WinForms enum and routes changes through NativeWindow
		/// so listeners hear about them. Without a native window it reports Normal and ignores
		/// sets.
		/// </summary>
		public new virtual System.Windows.Forms.FormWindowState WindowState
		{
			get
			{
				var instance = NativeWindow;
				return instance != null ? instance.WindowState : System.Windows.Forms.FormWindowState.Normal;
			}
			set
			{
				var instance = NativeWindow;
				if (instance != null) instance.WindowState = value;
			}
		}

		public virtual bool Enabled { get { return this.IsEnabled; } set { this.IsEnabled = value; } }
		/// <summary>
		/// Defaults for subclasses to override: monitor 1, centred on the screen.
		/// </summary>
		public virtual int PreferredMonitor { get { return 1; } }
		public virtual ScreenPositioningStyle PreferredScreenPosition { get { return ScreenPositioningStyle.ScreenCenter; } }

		/// <summary>
		/// Pausing disables input and resuming enables it again.
		/// </summary>
		public virtual void SetPaused(bool isNowPaused)
		{
			Enabled = !isNowPaused;
		}

		/// <summary>
		/// Neither null nor duplicate listeners are rejected.
		/// </summary>
		public void AttachAppWindowEventListener(IAppWindowEventListener listener)
		{
			lock (sync) {
				windowEventListeners.Add(listener);
			}
		}

		public void DetachAppWindowEventListener(IAppWindowEventListener listener)
		{
			lock (sync) {
				windowEventListeners.Remove(listener);
			}
		}

		/// <summary>
		/// Unlike fireWndProcEvent, listeners run while sync is held. An exception from the
		/// dispatch is written to debug output instead of being propagated.
		/// </summary>
		private void fireAppWindowEvent(Action<IAppWindowEventListener> listenerAction)
		{
			if (listenerAction == null) return;

			lock (sync) {
				try {
					windowEventListeners.Foreach(listenerAction);
				} catch (Exception ex) {
					DebugUtils.DebugWriteLine(ex.ToString());
				}
			}
		}


		public virtual void HandleAppStateChanged(AppStateChange change) { }
		public virtual void Start() { }
		public virtual void Stop() { }
		#endregion

		#region Lifetime Service Handlers

		/// <summary>
		/// Lifetime sponsor that AppWindowWpfNative.Renewal defers to. It must be set within
		/// INITIALISATION_TIMEOUT of the lease being created, or the lease stops being renewed.
		/// </summary>
		public ISponsor Sponsor { get; set; }

		#endregion

		/// <summary>
		/// Sets the WPF position and size directly; AppWindowWpfNative.SetBounds forwards here.
		/// </summary>
		public virtual void SetBounds(int left, int top, int width, int height)
		{
			this.Left = left;
			this.Top = top;
			this.Width = width;
			this.Height = height;
		}
	}
}

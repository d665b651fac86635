using System;
using System.Drawing;
using System.Windows.Forms;
using R3.Avalanche.Windows;
using R3.Avalanche.Core;

namespace R3.Avalanche.Plugin
{
	/// <summary>
	/// A window of a plugin app, as the host sees it: shown, moved, paused and told about the
	/// exercise. Implemented by the plugin windows and by the host's cross-AppDomain proxy.
	/// </summary>
	public interface IAppWindow : IDisposable
	{
		string UniqueWindowId { get; }
		int TaskID { get; set; }
		Image IconImageSmall { get; }
		Image IconImageMedium { get; }

		void Show();
		void Close();
		void BringToFront();
		void SendToBack();
		void MakeActiveAndVisible();

		string WindowCaption { get; set; }
		bool Visible { get; }
		FormWindowState WindowState { get; set; }
		bool Enabled { get; set; }
		int PreferredMonitor { get; }
		ScreenPositioningStyle PreferredScreenPosition { get; }

		void SetPaused(bool isNowPaused);
		void SetBounds(int left, int top, int width, int height);

		void AttachAppWindowEventListener(IAppWindowEventListener listener);
		void DetachAppWindowEventListener(IAppWindowEventListener listener);
		void AttachWndProcEventListener(IManagedWindowEventListener listener);
		void DetachWndProcEventListener(IManagedWindowEventListener listener);

		void HandleAppStateChanged(AppStateChange change);
		void Start();
		void Stop();
		void HandleShuttingDownWarning(ExerciseEndingProximity proximity);
	}
}

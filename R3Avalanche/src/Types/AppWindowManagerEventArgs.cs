/*
 * Event data that pairs an AppWindowManagerEventType with the IAppWindow it concerns; both are
 * fixed in the constructor and exposed only through read-only properties, so handlers cannot
 * change them.
 */
using System;
using R3.Avalanche.Plugin;
using R3.Avalanche.Core;

namespace R3.Avalanche.Types
{
	public class AppWindowManagerEventArgs : EventArgs
	{
		private readonly AppWindowManagerEventType eventType;
		private readonly IAppWindow appWindow;

		public AppWindowManagerEventArgs(AppWindowManagerEventType eventType, IAppWindow appWindow)
		{
			this.eventType = eventType;
			this.appWindow = appWindow;
		}

		public AppWindowManagerEventType EventType
		{
			get { return eventType; }
		}

		public IAppWindow AppWindow
		{
			get { return appWindow; }
		}
	}
}

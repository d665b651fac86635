/*
 * Serves the My Applications app with a single window. Initialise must run first: it keeps the
 * capabilities and creates the window. Start refills the window's list from Applications, and
 * activating an item hands its AppDetails to capabilities.StartApp. The pause, command, message
 * and phone callbacks do nothing here.
 */
using System.Linq;
using System.Windows.Forms;
using R3.Avalanche.Core;
using R3.Avalanche.Plugin;
using R3.Avalanche.Plugin.UI;

namespace R3.Avalanche.Apps
{
	/// <summary>
	/// The built-in "My Applications" app: a window listing the apps that are offered in My
	/// Applications; opening one starts it.
	/// </summary>
	public class MyApplicationsClient : IAppClientBehaviour
	{
		private IWindowedAppClientCapabilities capabilities;
		private MyApplicationsWindow window;

		public void Initialise(IWindowedAppClientCapabilities windowedAppClientCapabilities)
		{
			capabilities = windowedAppClientCapabilities;
			window = new MyApplicationsWindow(this);
		}

		public IAppWindow MainWindow
		{
			get { return window; }
		}

		/// <summary>
		/// The apps offered in My Applications, by menu name.
		/// </summary>
		public AppDetails[] Applications
		{
			get
			{
				var details = capabilities.StartMenuDetails;
				// A missing start menu or app list gives an empty array, so the window shows
				// nothing instead of throwing.
				if (details == null || details.SupportedAppDetails == null)
				{
					return new AppDetails[0];
				}
				// OrderBy on strings uses the default comparer, which is culture-sensitive.
				return details.SupportedAppDetails.Where(app => app.AvailableInMyApplications).OrderBy(app => app.AppMenuName).ToArray();
			}
		}

		public void StartApp(AppDetails appDetails)
		{
			capabilities.StartApp(appDetails);
		}

		public void Start()
		{
			// The list is filled only here, so later changes to the offered apps appear at the
			// next Start.
			window.Reload();
		}

		public void Stop()
		{
		}

		public void Pause()
		{
		}

		public void Resume()
		{
		}

		public void HandleAppStateChanged(AppStateChange change)
		{
		}

		public void ExecutePluginCommand(AppCommand command)
		{
		}

		public void HandleIncomingEmail(EmailDetails details, ref bool handled)
		{
		}

		public void HandleIncomingTextMessage(TextMessageDetails details, ref bool handled)
		{
		}

		public void HandlePhoneStateChanged(CallDetails details, PhoneState phoneState)
		{
		}

		private class MyApplicationsWindow : AppWindowBase
		{
			private readonly MyApplicationsClient client;
			/// <summary>
			/// With MultiSelect off, SelectedItems holds at most one item, so an activation starts
			/// at most one app.
			/// </summary>
			private readonly ListView applications = new ListView { Dock = DockStyle.Fill, View = View.List, MultiSelect = false };

			public MyApplicationsWindow(MyApplicationsClient client)
			{
				this.client = client;
				Text = "My Applications";
				Width = 320;
				Height = 400;
				Controls.Add(applications);
				applications.ItemActivate += (sender, e) =>
				{
					foreach (ListViewItem item in applications.SelectedItems)
					{
						// Tag holds the AppDetails that Reload attached to the item.
						client.StartApp((AppDetails)item.Tag);
					}
				};
			}

			public void Reload()
			{
				// Clearing first keeps a second Start from listing each app twice.
				applications.Items.Clear();
				foreach (var app in client.Applications)
				{
					applications.Items.Add(new ListViewItem(app.AppMenuName) { Tag = app });
				}
			}
		}
	}
}

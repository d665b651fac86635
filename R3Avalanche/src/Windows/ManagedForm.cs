using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Lifetime;
using System.Windows.Forms;
using R3.Avalanche.Types;

namespace R3.Avalanche.Windows
{
	/// <summary>
	/// A form whose window messages managed listeners see first (a listener that sets isHandled
	/// stops the default processing), and whose remoting lease is renewed by its Sponsor.
	/// </summary>
	public class ManagedForm : Form, IManagedForm, ISponsor
	{
		private readonly object sync = new object();
		private readonly List<IManagedWindowEventListener> wndProcEventListeners = new List<IManagedWindowEventListener>();
		private readonly DateTime initializeTimestamp = DateTime.UtcNow;

		public ISponsor Sponsor { get; set; }

		public void AttachWndProcEventListener(IManagedWindowEventListener listener)
		{
			if (listener == null) return;
			lock (sync)
			{
				wndProcEventListeners.Add(listener);
			}
			listener.RegisterForm(this);
		}

		public void DetachWndProcEventListener(IManagedWindowEventListener listener)
		{
			if (listener == null) return;
			lock (sync)
			{
				wndProcEventListeners.Remove(listener);
			}
			listener.UnregisterForm(this);
		}

		protected override void WndProc(ref Message m)
		{
			List<IManagedWindowEventListener> listeners;
			lock (sync)
			{
				listeners = new List<IManagedWindowEventListener>(wndProcEventListeners);
			}
			bool isHandled = false;
			if (listeners.Count > 0)
			{
				var data = WindowMessageData.FromMessage(ref m);
				foreach (var listener in listeners)
				{
					listener.HandleWndProcEvent(this, ref data, ref isHandled);
				}
			}
			if (!isHandled) base.WndProc(ref m);
		}

		public override object InitializeLifetimeService()
		{
			var lease = (ILease)base.InitializeLifetimeService();
			if (lease.CurrentState == LeaseState.Initial)
			{
				lease.InitialLeaseTime = SponsoredMarshalByRefObject.DEFAULT_RENEWAL;
				lease.RenewOnCallTime = SponsoredMarshalByRefObject.DEFAULT_RENEWAL;
			}
			lease.Register(this);
			return lease;
		}

		/// <summary>
		/// Hands renewal to the Sponsor; until it is set, renews for INITIALISATION_TIMEOUT from the
		/// lease's creation.
		/// </summary>
		TimeSpan ISponsor.Renewal(ILease lease)
		{
			try
			{
				var sponsor = Sponsor;
				if (sponsor == null)
				{
					return DateTime.UtcNow - initializeTimestamp < SponsoredMarshalByRefObject.INITIALISATION_TIMEOUT ? SponsoredMarshalByRefObject.INITIALISATION_TIMEOUT : TimeSpan.Zero;
				}
				return sponsor.Renewal(lease);
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
				return TimeSpan.Zero;
			}
		}
	}
}

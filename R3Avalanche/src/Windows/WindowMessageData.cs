using System;
using System.Windows.Forms;

namespace R3.Avalanche.Windows
{
	/// <summary>
	/// A window message as wndproc listeners see it, without the window handle.
	/// </summary>
	[Serializable]
	public struct WindowMessageData
	{
		public int Msg;
		public IntPtr WParam;
		public IntPtr LParam;

		public WindowMessageData(int msg, IntPtr wParam, IntPtr lParam)
		{
			Msg = msg;
			WParam = wParam;
			LParam = lParam;
		}

		public static WindowMessageData FromMessage(ref Message m)
		{
			return new WindowMessageData(m.Msg, m.WParam, m.LParam);
		}
	}
}

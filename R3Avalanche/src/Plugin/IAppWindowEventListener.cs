namespace R3.Avalanche.Plugin
{
	/// <summary>
	/// Told when an app window is activated, closed, disposed or changes its caption.
	/// </summary>
	public interface IAppWindowEventListener
	{
		void HandleWindowActivated(IAppWindow window);
		void HandleWindowClosed(IAppWindow window);
		void HandleWindowDisposed(IAppWindow window);
		void HandleWindowCaptionChanged(IAppWindow window);
	}
}

using R3.Avalanche.Plugin.UI;

namespace R3.Avalanche.Apps
{
  /// <summary>
  /// Base form of the windows that the simulation host opens itself, such as the browser. It is
  /// the plugin SDK's AppWindowBase, so these windows are managed, listed and tasked like any
  /// plugin window, and a core window besides: the app client that opens it is handed to it, and
  /// the window manager attaches it to the client-side data model while it is registered.
  /// </summary>
  public class CoreAppWindowBase : AppWindowBase, ICoreAppWindow
  {
    public IAppClient AppClient { get; set; }

    /// <summary>
    /// A window that shows the client-side model subscribes to it here; the base shows none.
    /// </summary>
    public virtual void AttachToClientSideDataModel()
    {
    }

    /// <summary>
    /// Undoes AttachToClientSideDataModel when the window is unregistered.
    /// </summary>
    public virtual void DetachFromClientSideDataModel()
    {
    }
  }
}

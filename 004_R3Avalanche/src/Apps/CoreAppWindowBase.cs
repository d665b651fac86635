using R3.Avalanche.Plugin.UI;

namespace R3.Avalanche.Apps
{
  /// <summary>
  /// Base form of the windows that the simulation host opens itself, such as the browser. It is
  /// the plugin SDK's AppWindowBase, so these windows are managed, listed and tasked like any
  /// plugin window.
  /// </summary>
  public class CoreAppWindowBase : AppWindowBase
  {
  }
}

using System;
using System.Runtime.InteropServices;

namespace R3.Avalanche.Apps
{
  /// <summary>
  /// The object that pages shown in a BrowserAppWindow reach as window.external: a page's call is
  /// handed to the window, which routes it to the web app named. It keeps the window only until the
  /// window is disposed; calls after that return null.
  /// </summary>
  [ComVisible(true)]
  public class BrowserScriptingProxy : IDisposable
  {
    private BrowserAppWindow window;

    public BrowserScriptingProxy(BrowserAppWindow window)
    {
      this.window = window;
    }

    public object AvalancheScriptCall(string webAppName, string methodName, params object[] arguments)
    {
      var target = window;
      return target == null ? null : target.AvalancheScriptCall(webAppName, methodName, arguments);
    }

    public void Dispose()
    {
      window = null;
    }
  }
}

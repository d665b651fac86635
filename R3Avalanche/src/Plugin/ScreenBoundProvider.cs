/*
 * Answers screen-index and screen-bounds questions using this process's display setup, for callers
 * that hold it as a remoting proxy in another AppDomain. It is passed to the plugin domain by
 * PluginRuntimeEnvironment.
 */
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using System;
using System.Drawing;
using System.Windows.Forms;


namespace R3.Avalanche.Plugin
{
    public class ScreenBoundProvider : MarshalByRefObject, IScreenBoundProvider
    {
        public override object InitializeLifetimeService()
        {
            // Returning null gives the remoting object an unlimited lease, so the plugin domain's
            // proxy does not expire while it is still in use.
            return null;
        }

        #region IScreenBoundProvider Members

        public int  GetScreenIndex(Point point)
        {
            // Screen.FromPoint returns the screen containing the point, or the nearest one, and
            // DisplayManager converts that screen to its own index.
            return DisplayManager.GetUserScreenIndex(Screen.FromPoint(point));
        }

        public Rectangle GetScreenBounds(int screen_index)
        {
            return DisplayManager.GetUserScreen(screen_index).Bounds;
        }

        #endregion
    }
}

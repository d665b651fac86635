using System;
using System.Windows;
using System.Windows.Threading;

namespace AvalancheLauncher
{
    /// <summary>
    /// Runs an action on a WPF dispatcher's thread: at once when already there, otherwise queued
    /// (Invoke) or queued and waited for (InvokeAndWait).
    /// </summary>
    public static class WpfInvoker
    {
        public static void Invoke(Dispatcher dispatcher, Action action)
        {
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.BeginInvoke(action);
        }

        public static void InvokeAndWait(Window window, Action action)
        {
            if (window.Dispatcher.CheckAccess())
                action();
            else
                window.Dispatcher.Invoke(action);
        }
    }
}

using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using R3.Avalanche.Apps;
using R3.Avalanche.Plugin.UI;
using R3.Avalanche.Types;
using Xunit;

namespace R3Avalanche.Tests.Plugin
{
    /// <summary>
    /// The simulated OS's taskbar in a window. The hub and the simulated OS that hold it keep a WPF
    /// start menu, which Mono cannot load, so here the taskbar sits in a plain form as the hub's
    /// task area.
    /// </summary>
    public class SimulatedOsWindowTests
    {
        private static bool pumpUntil(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 5000)
            {
                Application.DoEvents();
            }
            return condition();
        }

        [Fact]
        public void TheTaskBarListsTheWindowsTheWindowManagerRegisters_AndDropsThemWhenUnregistered()
        {
            var windowManager = new AppWindowManager();
            windowManager.Start();
            var appWindow = new AppWindowBase { Text = "Quarterly Flood Report Overview" };
            using (var taskArea = new Form { Width = 1000, Height = 41 })
            {
                try
                {
                    var taskBar = new DefaultOSTaskBar { Dock = DockStyle.Fill };
                    taskBar.SimulatedOS = new RunningDesktop();
                    taskBar.WindowManager = windowManager;
                    taskArea.Controls.Add(taskBar);
                    taskArea.Show();
                    Application.DoEvents();

                    var buttons = taskBar.Controls.Find("buttonPanel", true).Single().Controls;
                    windowManager.RegisterWindow(1, appWindow);
                    Assert.True(pumpUntil(() => buttons.Count == 1));
                    // Captions over 23 characters are cut to 20 and an ellipsis.
                    Assert.Equal("Quarterly Flood Repo...", buttons[0].Text);
                    Assert.Equal(1, appWindow.TaskID);

                    windowManager.UnregisterWindow(appWindow);
                    Assert.True(pumpUntil(() => buttons.Count == 0));
                }
                finally
                {
                    appWindow.Dispose();
                    windowManager.Stop();
                }
            }
        }

        private class RunningDesktop : ISimulatedOsStateLookup
        {
            public bool IsPaused { get { return false; } }
        }
    }
}

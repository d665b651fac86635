// Stand-in for the ClickOnceUninstaller library (not served), written from the launcher's calls
// (LauncherApp.ConfirmClickOnceLauncherRemoved): finds an application's entry among the current user's
// uninstall keys and removes it by running its uninstall command, then deleting the entry.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Win32;

namespace ClickOnceUninstaller
{
    public class UninstallInfo
    {
        public const string UninstallRegistryPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

        public string Key { get; private set; }
        public string DisplayName { get; private set; }
        public string UninstallString { get; private set; }

        /// <summary>The uninstall entry whose DisplayName is appName, or null.</summary>
        public static UninstallInfo Find(string appName)
        {
            using (var uninstall = Registry.CurrentUser.OpenSubKey(UninstallRegistryPath))
            {
                if (uninstall == null)
                    return null;
                foreach (var keyName in uninstall.GetSubKeyNames())
                {
                    using (var app = uninstall.OpenSubKey(keyName))
                    {
                        if (app != null && appName.Equals(app.GetValue("DisplayName") as string, StringComparison.OrdinalIgnoreCase))
                            return new UninstallInfo { Key = keyName, DisplayName = appName, UninstallString = app.GetValue("UninstallString") as string };
                    }
                }
            }
            return null;
        }
    }

    public class Uninstaller
    {
        /// <summary>
        /// The stub runs the entry's uninstall command and then deletes the entry. The real library
        /// does not run that command; it removes the application's files, start-menu entries and
        /// registry keys itself.
        /// </summary>
        public void Uninstall(UninstallInfo uninstallInfo)
        {
            var steps = new List<IUninstallStep> { new RunUninstallCommand(uninstallInfo), new RemoveUninstallEntry(uninstallInfo) };
            var componentsToRemove = new List<string> { uninstallInfo.DisplayName };
            foreach (var step in steps)
            {
                step.Prepare(componentsToRemove);
                step.PrintDebugInformation();
                step.Execute();
                step.Dispose();
            }
        }

        class RunUninstallCommand : IUninstallStep
        {
            readonly UninstallInfo _info;
            string _fileName;
            string _arguments;

            public RunUninstallCommand(UninstallInfo info) { _info = info; }

            public void Prepare(List<string> componentsToRemove)
            {
                var command = (_info.UninstallString ?? "").Trim();
                var end = command.StartsWith("\"") ? command.IndexOf('"', 1) + 1 : command.IndexOf(' ');
                if (end <= 0)
                    end = command.Length;
                _fileName = command.Substring(0, end).Trim('"');
                _arguments = command.Substring(end).Trim();
            }

            public void PrintDebugInformation()
            {
                Debug.WriteLine("Uninstall command: {0} {1}", _fileName, _arguments);
            }

            public void Execute()
            {
                if (_fileName.Length == 0)
                    return;
                using (var process = Process.Start(_fileName, _arguments))
                {
                    process?.WaitForExit();
                }
            }

            public void Dispose() { }
        }

        class RemoveUninstallEntry : IUninstallStep
        {
            readonly UninstallInfo _info;

            public RemoveUninstallEntry(UninstallInfo info) { _info = info; }

            public void Prepare(List<string> componentsToRemove) { }

            public void PrintDebugInformation()
            {
                Debug.WriteLine("Uninstall entry: {0}\\{1}", UninstallInfo.UninstallRegistryPath, _info.Key);
            }

            public void Execute()
            {
                using (var uninstall = Registry.CurrentUser.OpenSubKey(UninstallInfo.UninstallRegistryPath, true))
                {
                    if (uninstall != null && uninstall.GetSubKeyNames().Contains(_info.Key))
                        uninstall.DeleteSubKeyTree(_info.Key);
                }
            }

            public void Dispose() { }
        }
    }
}

using System;

namespace AvalancheLauncher
{
    public static class LauncherConstants
    {
        public const bool IsDevelopment = false;
        public static string LauncherAppName = "AvalancheLauncher";
        public static string LauncherFriendlyName = "Avalanche Launcher";
        public static string ProductName = "Avalanche";
       public static string CopyrightMessage = "© 2004-2018 Vendor. All rights reserved.";
        public static string SoftwareUpdatesUri = "https://downloads.vendor.example/Launcher";

        public static String ApplyToMessage(string messageText)
        {
            // A null message returns null; placeholders match exactly and case-sensitively, so
            // "Run {ProductName}" becomes "Run Avalanche" while "{productname}" stays as written.
            return messageText?.Replace("{ProductName}", ProductName)
                .Replace("{LauncherAppName}", LauncherAppName)
                .Replace("{LauncherFriendlyName}", LauncherFriendlyName)
                .Replace("{CopyrightMessage}", CopyrightMessage);
        }
    }
}

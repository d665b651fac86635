using System;

namespace R3.Avalanche.Updates
{
    /// <summary>
    /// Delegate for events related to package list changes
    /// </summary>
    public delegate void PackageListChangedEventHandler();
}

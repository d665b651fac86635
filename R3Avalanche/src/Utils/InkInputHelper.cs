using System;
using System.Windows.Input;

namespace R3.Avalanche.Utils
{
    public static class InkInputHelper
    {
        /// <summary>
        /// Makes WPF drop every tablet device it has registered by calling non-public framework
        /// members through reflection. These member names must match the framework's private
        /// members exactly, or InvokeMember throws.
        /// </summary>
        public static void DisableWPFTabletSupport()
        {
            // Get a collection of the tablet devices for this window.  
            TabletDeviceCollection devices = Tablet.TabletDevices;

            if (devices.Count > 0)
            {
                // Get the Type of InputManager.
                System.Type inputManagerType = typeof(System.Windows.Input.InputManager);

                // Call the StylusLogic property on the InputManager.Current instance.
                object stylusLogic = inputManagerType.InvokeMember("StylusLogic",
                    System.Reflection.BindingFlags.GetProperty |
                    System.Reflection.BindingFlags.Instance |
                    System.Reflection.BindingFlags.NonPublic, null,
                    InputManager.Current, null);

                if (stylusLogic != null)
                {
                    // Get the type of the stylusLogic returned from the call to StylusLogic.
                    System.Type stylusLogicType = stylusLogic.GetType();

                    // Loop until there are no more devices to remove.
                    System.Type tabletDevicesType = devices.GetType();

                    int badIndices = 0;
                    // Walks from the last index down, because each removal shifts later devices to
                    // lower indices.
                    for (int i = (devices.Count - 1); i >= 0; i--)
                    {
                        int oldTabletCount = devices.Count;

                        // InvokeMember is used to call the private method HandleTabletRemoved against
                        // the TabletDeviceCollection. The HandleTabletRemoved is passed
                        // the device index as a uint to remove from the collection and raise the TabletRemoved event.
                        tabletDevicesType.InvokeMember("HandleTabletRemoved", System.Reflection.BindingFlags.InvokeMethod |
                            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null,
                                                       devices, new object[1] { (uint)i });

                        // If the collection's own handler did not shrink the list, the stylus
                        // logic's handler is tried with the same index.
                        if (devices.Count == oldTabletCount)
                        {
                            stylusLogicType.InvokeMember("OnTabletRemoved", System.Reflection.BindingFlags.InvokeMethod |
                                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null,
                                stylusLogic, new object[1] { (uint)i });
                        }

                        // A device that survived both calls is only counted and logged, not
                        // retried.
                        if (devices.Count == oldTabletCount)
                            badIndices++;
                    }
                    if (badIndices > 0)
                        Devel.LogWarning("While attempting to disable WPF Tablet Support, {0} device(s) could not be removed", badIndices);
                    else
                        Devel.LogInfo("Successfully disabled WPF Tablet Support for all devices");
                }
            }
        }
    }
}

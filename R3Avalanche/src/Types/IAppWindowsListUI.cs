/*
 * A UI that is given a simulated OS state lookup and a window manager through settable properties.
 */
namespace R3.Avalanche.Types
{
    public interface IAppWindowsListUI
    {
        ISimulatedOsStateLookup SimulatedOS { get; set; }
        IAppWindowManager WindowManager { get; set; }

    }
}

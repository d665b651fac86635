/*
 * A UI that holds a settable task starter and receives the available app details.
 */
using R3.Avalanche.Apps;
using R3.Avalanche.Plugin;

namespace R3.Avalanche.Types
{
    public interface IAppTaskStarterUI
    {
        IAppTaskStarter TaskStarter { get; set; }
        void RegisterAvailableApps(AppDetails[] appDetailsList);
    }
}

/*
 * Declares a single initialisation call that hands an implementing object an AppDomainHost.
 */
namespace R3.Avalanche.Types
{
    public interface IAppDomainObjectHosted
    {
        void AppDomainInitialise(AppDomainHost appDomainHost);
    }
}

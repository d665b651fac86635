/*
 * Internal service control: start with a standalone flag and feature set, stop, handle user
 * disconnects, and test availability.
 */
namespace R3.Avalanche.Types
{
    public interface IAvalancheServiceInternal : IAvailabilityTestable
    {
        IServerOutputTarget ServerOutputTarget { get; set; }

        void StartService(bool isStandaloneMode, IAvalancheFeatures features);
        void StopService();
        void HandleUserDisconnected(string login);
    }
}

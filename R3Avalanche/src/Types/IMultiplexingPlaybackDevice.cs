using System.ServiceModel;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Provide a target for playing backe network data, for testing audio pathways
    /// </summary>
    public interface IMultiplexingPlaybackDevice
    {
        /// <summary>
        /// Network data goes in here; playback runs between Start and Stop.
        /// </summary>
        void AddSamples(ClientNetworkData data);
        void Start();
        void Stop();
    }
}

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Behavioral interface for plugin whose gui has monitoring settings
    /// </summary>
    public interface IHasUserMonitoring
    {
        /// <summary>
        /// Settable, so the monitoring settings can be replaced after construction.
        /// </summary>
        UserMonitoringDetails UserMonitoring { get; set; }
    }
}

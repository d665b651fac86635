namespace R3.Avalanche.Types
{
    /// <summary>
    /// The video conferencing of a client.
    /// </summary>
    public interface IVideoConferencingManager
    {
    }
}

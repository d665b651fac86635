namespace R3.Avalanche.Types
{
    /// <summary>
    /// The callback type of a WCF connection that takes no callbacks.
    /// </summary>
    public interface INoCallback
    {
    }
}

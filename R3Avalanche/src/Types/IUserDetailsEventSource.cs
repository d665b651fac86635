namespace R3.Avalanche.Types
{
    /// <summary>
    /// A source of user details whose changes are announced to its listeners.
    /// </summary>
    public interface IUserDetailsEventSource
    {
    }
}

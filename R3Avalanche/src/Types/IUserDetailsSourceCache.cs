/*
 * A user details source that also holds a settable RemoteSource of the same kind.
 */
namespace R3.Avalanche.Types
{
    public interface IUserDetailsSourceCache : IUserDetailsSource
    {
        IUserDetailsSource RemoteSource { get; set; }
    }
}

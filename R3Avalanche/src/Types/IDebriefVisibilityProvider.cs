/*
 * Declares one member, a DebriefVisibility value that callers can both read and set.
 */
namespace R3.Avalanche.Types
{
    public interface IDebriefVisibilityProvider
    {
        DebriefVisibility DebriefVisibility { get; set; }
    }
}

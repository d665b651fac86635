/*
 * Declares a lookup that maps a user login to the name shown for that user.
 */
namespace R3.Avalanche.Types
{
    public interface IDisplayNameLookup
    {
        string GetDisplayNameForUser(string login);
    }
}

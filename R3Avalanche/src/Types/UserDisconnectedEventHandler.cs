/*
 * Callback given the login of a disconnected user.
 */
namespace R3.Avalanche.Types
{
    public delegate void UserDisconnectedEventHandler(string login);
}

/*
 * Callback for a connecting user, given the login and its IUserServiceListener.
 */
using R3.Avalanche.Types;

namespace R3.Avalanche.Types
{
    public delegate void UserConnectedEventHandler(string login, IUserServiceListener serverListener);
}

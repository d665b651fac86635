using System;
using System.Collections.Generic;
using System.Windows.Media;
using R3.Avalanche.Types;

namespace R3.Avalanche.Whiteboard
{
    /// <summary>
    /// The session that a whiteboard controller works in: the local user, the connected sites and
    /// the badge each site is shown with.
    /// </summary>
    public interface IWhiteboardControllerHost
    {
        event EventHandler<UsersConnectedChangeArgs> OnConnectedUsersChanged;

        string MyLogin { get; }

        IEnumerable<string> ConnectedUserLogins { get; }

        Color GetBadgeColorForLogin(string login);

        string GetBadgeAcronymForLogin(string login);
    }
}

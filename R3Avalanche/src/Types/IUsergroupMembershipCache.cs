/*
 * Returns the visible users and groups through two out lists, and Refresh reloads them.
 */
using System;
using System.Collections.Generic;

namespace R3.Avalanche.Types
{
    public interface IUsergroupMembershipCache : IDisposable
    {
        void Refresh();
        void GetUsersInMyGroups(out List<UserDetails> visibleUsers, out List<GroupDetails> visibleGroups);
    }
}

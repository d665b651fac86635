/*
 * Declares a monitor of inject playback. It takes start and finish notices keyed by inject Guid
 * and a disconnect notice per user, and answers whether anything is playing overall or for one
 * name. It also returns a snapshot of string keys mapped to lists of inject Guids and raises
 * OnInjectPlaybackChanges.
 */
using System;
using System.Collections.Generic;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Single source for knowing whether any attached injects are playing
    /// </summary>
    public interface IInjectPlaybackMonitor
    {
        string OwnerLogin { get; set; }
        
        bool IsAnyInjectPlaying { get; }

        bool IsAnyInjectPlayingFor(string name);

        string[] UsersViewingInjects { get; }

        void NotifyInjectStarted(Guid injectGuid);

        void NotifyInjectFinished(Guid injectGuid);

        void NotifyUserDisconnected(string userLogin);

        Dictionary<string, List<Guid>> GetPlaybackStateForAllUsers();


        event EventHandler OnInjectPlaybackChanges;
    }
}

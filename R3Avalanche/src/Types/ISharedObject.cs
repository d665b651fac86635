/*
 * Lets a shared object hold its sharing controller and react to synced field states and to being
 * unsubscribed.
 */
using System.Collections.Generic;

namespace R3.Avalanche.Types
{
  public interface ISharedObject
  {
    ISharingController SharingController { get; set; }
    void HandleSyncFieldUpdated(Dictionary<string,object> latestStates);
    void HandleSyncObjectUnsubscribed();
	}
}

/*
 * Notify at once, or delayed with all updates or only the latest.
 */
namespace R3.Avalanche.Types
{
    public enum SimArenaNotificationMode
    {
        InstantNotify,

        DelayedNotifyAllUpdates,

        DelayedNotifyMostRecentOnly
    }
}

using R3.Avalanche.Client;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A component that wants to be notified when a live observation history event is recorded
    /// </summary>
    public interface IHistoryEventTarget
    {
        /// <summary>
        /// Called for each history event as it is recorded live.
        /// </summary>
        void HandleNewHistoryItem(HistoryItemDetails historyItem);
    }
}

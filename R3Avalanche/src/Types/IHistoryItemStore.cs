/*
 * Declares a history item store keyed by an integer session id. It reads a session's items either
 * deserialized or as raw strings, adds an item and returns its Guid, updates or deletes items, and
 * finds the item that holds a given user submission.
 */
using System;
using R3.Avalanche.Types;

namespace R3.Avalanche.Types
{
    public interface IHistoryItemStore : IAvailabilityTestable
    {
        HistoryItemDetails[] GetHistoryItemsForSession(int sessionID);
        string[] GetHistoryItemsForSessionNonDeserialized(int sessionID);
        Guid AddNewHistoryItem(int sessionID, HistoryItemDetails itemDetails);
        void UpdateHistoryItem(Guid historyItemID, int sessionId, HistoryItemDetails itemDetails);
        void DeleteHistoryItem(HistoryItemDetails details);
        HistoryItemDetails GetHistoryItemWithUserSubmission(Guid userSubmissionId);
    }
}

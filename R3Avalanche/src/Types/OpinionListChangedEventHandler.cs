/*
 * Receives the new opinion list state after the list changes.
 */
namespace R3.Avalanche.Types
{
    public delegate void OpinionListChangedEventHandler(OpinionListState opinionList);
}

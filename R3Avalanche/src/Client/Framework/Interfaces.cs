/*
 * Small timeline contracts: access to a wrapped editable item, a login and time for an
 * observation, and creation of a key for an external timeline drop.
 */
using System;
using R3.Avalanche.Types;

namespace R3.Avalanche.Client.Framework
{
    public interface IGuiEditableItemTimelineItemWrapper
    {
        IGuiEditableItem EditableItemBeingWrapped { get; }
    }

    public interface IManagedObservationItem
    {
        string AppliesToLogin { get; set; }

        TimeSpan ObservationTime { get; set; }
    }

    public interface ITimelineDroppableViewModel
    {
        ExternalTimelineItemReference CreateExternalItemKey();
    }
}

/*
 * Holds a timeline-droppable view model in a MarshalByRefObjectPersistent object.
 */
using R3.Avalanche.Types;

namespace R3.Avalanche.Client.Framework
{
    public class TimelineDroppableViewModelWrapper : MarshalByRefObjectPersistent
    {
        public ITimelineDroppableViewModel ViewModel
        {
            get;
            set;
        }
    }
}

/*
 * Edit-side view model for observation items. It exposes whether the item is linked to a timeline
 * time and a caption that says so. It also builds the reference used when the item is dropped onto
 * the timeline.
 */
using System;
using R3.Avalanche.Types;
using GalaSoft.MvvmLight.Command;
using log4net;
using System.ComponentModel.DataAnnotations;
using GalaSoft.MvvmLight.Messaging;
using R3.Avalanche.Client.Extensibility;
using Autofac;

namespace R3.Avalanche.Client.Framework
{
    public abstract class ManagedObservationItemEditorViewModelBase<T> : 
        UniqueItemEditorViewModelBase<T>, 
        ITimelineDroppableViewModel where T: ManagedObservationItem, IGuiEditableItem, IHasGuid
    {
        public ManagedObservationItemEditorViewModelBase(ILifetimeScope lifetimeScope, T itemBeingEdited)
            : base(lifetimeScope, itemBeingEdited)
        {
        }

        protected override void invalidateOwnProperties()
        {
            // Both properties come from ItemBeingEdited, so they must be raised again whenever the
            // base replaces that item.
            RaisePropertyChanged(() => ObservedWhenAndForWhomCaption);
            RaisePropertyChanged(() => IsUnlinkedToTimeAndTrack);
        }

        public string ObservedWhenAndForWhomCaption
        {
            get
            {
                // An observation at exactly time zero cannot be told apart from an unlinked one
                // and shows the drag prompt.
                if( ItemBeingEdited.ObservationTime != TimeSpan.Zero)
                    return "Observed at " + ItemBeingEdited.ObservationTime.SessionTimeToString();
                
                return "Drag to timeline to link this observation";
            }
        }
    
        public bool IsUnlinkedToTimeAndTrack
        {
            get
            {
                return ItemBeingEdited.ObservationTime == TimeSpan.Zero;
            }
            
        }

        public virtual ExternalTimelineItemReference CreateExternalItemKey()
        {
            // Uses the generic argument T, not the runtime type of the item, together with the
            // item's Guid.
            return new ExternalTimelineItemReference(typeof(T), ItemBeingEdited.Guid);
        }
    }
}

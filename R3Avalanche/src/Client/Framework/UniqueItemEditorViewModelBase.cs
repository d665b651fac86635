/*
 * Base view model that keeps one item under edit, tracked by its Guid rather than by reference.
 * When changed items are broadcast, a matching Guid swaps in the new instance. A document refresh
 * reloads the item through the abstract lookup. Either path then asks the subclass to invalidate
 * properties that depend on the item itself and those that depend on other data. The delete
 * command sends the single item through the shared delete request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R3.Avalanche.Types;
using GalaSoft.MvvmLight.Command;
using log4net;
using System.ComponentModel.DataAnnotations;
using GalaSoft.MvvmLight.Messaging;
using R3.Avalanche.Client.Extensibility;
using Autofac;
using R3.Avalanche.Client.Common;

namespace R3.Avalanche.Client.Framework
{
    public abstract class UniqueItemEditorViewModelBase<T> : ExtensionEditorViewModelBase where T : class, IGuiEditableItem, IHasGuid
    {
        protected T _itemBeingEdited;
        protected RelayCommand _deleteCommand;

        protected UniqueItemEditorViewModelBase(ILifetimeScope lifetimeScope, T itemBeingEdited)
            : base(lifetimeScope)
        {
            _itemBeingEdited = itemBeingEdited;
            _deleteCommand = new RelayCommand(delete_Execute);
        }

        public RelayCommand DeleteCommand
        {
            get { return _deleteCommand; }
        }

        private void delete_Execute()
        {
            ExtensionUtils.RequestDeleteItems(this, new T[] { _itemBeingEdited });
        }

        protected override void handleItemsChanged(IEnumerable<IGuiEditableItem> changedItems)
        {
            if (_itemBeingEdited == null)
                return;

            // OfType filters out both the other item types and any nulls before the Guid
            // comparison.
            var guiEditableItems = changedItems.OfType<T>().ToList();

            var changedItem = from i in guiEditableItems
                              where i.Guid == _itemBeingEdited.Guid
                              select i;

            if (changedItem.Any())
            {
                // If several changed items share the Guid, the first one wins.
                _itemBeingEdited = changedItem.First();
                invalidateOwnProperties();
            }

            // Runs even when the edited item is not among the changed ones, since related data may
            // have changed.
            invalidateRelativeProperties();
        }

        protected override void refreshFromDocument()
        {
            if (_itemBeingEdited == null)
                return;

            // If the lookup returns null, the field stays null, and this method and
            // handleItemsChanged return early from then on.
            _itemBeingEdited = getItemFromDataModel(_itemBeingEdited.Guid);

            if (_itemBeingEdited == null)
                return;

            invalidateOwnProperties();
            invalidateRelativeProperties();
        }

        public T ItemBeingEdited
        {
            get { return _itemBeingEdited; }
        }

        protected abstract T getItemFromDataModel(Guid itemId);
        protected abstract void invalidateRelativeProperties();
        protected abstract void invalidateOwnProperties();
    }
}

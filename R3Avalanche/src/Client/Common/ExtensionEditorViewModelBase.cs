/*
 * Base for editor view models that keep in step with the open document through the MVVM Light
 * default messenger. The constructor subscribes four message handlers, which forward to the
 * abstract item-change and reload methods or to overridable hooks. Dispose runs the subclass
 * dispose hook and then removes the same four subscriptions. Subclasses must supply the reactions
 * to changed items and to a full reload, while the other hooks do nothing by default.
 */
#region

using System;
using System.Collections.Generic;
using Autofac;
using GalaSoft.MvvmLight.Messaging;
using R3.Avalanche.Types;

#endregion

// ReSharper disable CheckNamespace
namespace R3.Avalanche.Client.Common {
    public abstract class ExtensionEditorViewModelBase : ViewModelBase, IDisposable {

        /// <summary>
        /// Autofac scope handed to the constructor and kept for subclasses; the base class itself
        /// resolves nothing from it.
        /// </summary>
        protected ILifetimeScope _lifetimeScope;

        protected abstract void handleItemsChanged(IEnumerable<IGuiEditableItem> changedItems);

        protected abstract void refreshFromDocument();

        protected ExtensionEditorViewModelBase(ILifetimeScope lifetimeScope)
        {
            _lifetimeScope = lifetimeScope;

            Messenger.Default.Register<EditableItemsChangedMessage>(
                        this, 
                        handleItemsChangedMessage);

            Messenger.Default.Register<EditableItemViewConfigurationChangedMessage>(
                this,
                handleItemViewConfigurationMessage);

            Messenger.Default.Register<RefreshGUIRequiredMessage>(
                this,
                handleRefreshGuiRequiredMessage);

            Messenger.Default.Register<DocumentReadyMessage>(
                this,
                handleDocumentReadyMessage);
        }

        public void Dispose()
        {
            // The subclass hook runs before the subscriptions are removed, so messages can still
            // arrive while it runs.
            dispose();

            Messenger.Default.Unregister<EditableItemsChangedMessage>(
                        this, 
                        handleItemsChangedMessage);

            Messenger.Default.Unregister<EditableItemViewConfigurationChangedMessage>(
                this,
                handleItemViewConfigurationMessage);

            Messenger.Default.Unregister<RefreshGUIRequiredMessage>(
                this,
                handleRefreshGuiRequiredMessage);

            Messenger.Default.Unregister<DocumentReadyMessage>(
                this,
                handleDocumentReadyMessage);
        }

        private void handleItemViewConfigurationMessage(EditableItemViewConfigurationChangedMessage obj)
        {
            handleViewConfigurationChanged();
        }

        private void handleItemsChangedMessage(EditableItemsChangedMessage items)
        {
            handleItemsChanged(items.Items);
        }

        private void handleRefreshGuiRequiredMessage(RefreshGUIRequiredMessage refreshMessage)
        {
            // Skips the reload when this instance sent the request, so a view model is not
            // refreshed from the document by its own change.
            if (refreshMessage.Executor != this)
            {
                refreshFromDocument();
            }
        }

        private void handleDocumentReadyMessage(DocumentReadyMessage readyMessage)
        {
            // Reloads from the document before calling the ready hook, so the hook sees state that
            // is already refreshed.
            refreshFromDocument();

            handleDocumentReady();
        }

        protected virtual void handleDocumentReady()
        {

        }

        protected virtual void handleViewConfigurationChanged()
        {
        }

        protected virtual void dispose()
        {
        }
    }
}

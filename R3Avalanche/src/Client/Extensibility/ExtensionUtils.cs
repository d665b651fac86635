/*
 * Publishes edit requests and notifications about editable items and the document as message
 * objects on MvvmLight's Messenger.Default. Each message carries the calling object as executor.
 * Nothing here changes items directly; whatever is registered for these messages acts on them.
 * UpdateOrAddToList is a separate list helper that replaces or appends an item by matching Guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Client.Extensibility
{
    public static class ExtensionUtils
    {
        /// <summary>
        /// Each item goes through ObjectUtils.CloneShallow, and changeMethod runs on the returned
        /// value rather than on the passed item. The edited values are then sent together in one
        /// EditableItemsChangeRequest. An empty sequence still sends a request, with an empty list.
        /// </summary>
        public static void RequestChangeItems<T>(this object executor, IEnumerable<T> itemsToChange, Action<T> changeMethod)
            where T : class, R3.Avalanche.Types.IGuiEditableItem, new()
        {
            List<T> editedItems = new List<T>();
            foreach (T item in itemsToChange)
            {
                T editedItem = ObjectUtils.CloneShallow(item);
                changeMethod(editedItem);
                editedItems.Add(editedItem);
            }

            Messenger.Default.Send(new EditableItemsChangeRequest(executor, editedItems));
        }

        public static void RequestAddItems<T>(this object executor, T itemToAdd)
            where T : class, R3.Avalanche.Types.IGuiEditableItem, new()
        {
            // Wraps the single item in a one-element array so that both overloads send the same
            // EditableItemsAddRequest.
            RequestAddItems(executor, new[] { itemToAdd });
        }

        public static void RequestAddItems<T>(this object executor, IEnumerable<T> itemsToAdd)
            where T : class, R3.Avalanche.Types.IGuiEditableItem, new()
        {
            Messenger.Default.Send(new EditableItemsAddRequest(executor, itemsToAdd));
        }


        /// <summary>
        /// Unlike the add and change requests, this is not an extension method, so it is called
        /// through the class name.
        /// </summary>
        public static void RequestDeleteItems<T>(object executor, IEnumerable<T> itemsToDelete)
            where T : class, R3.Avalanche.Types.IGuiEditableItem
        {
            Messenger.Default.Send(new EditableItemsDeleteRequest(executor, itemsToDelete));
        }

        public static void NotifyItemViewConfigurationChanged(object executor, Type itemType, Guid itemId)
        {
            Messenger.Default.Send(new EditableItemViewConfigurationChangedMessage(executor, itemType, itemId));
        }

        public static void NotifyItemsChanging(object executor)
        {
            // The changing message carries only the executor, with a null item list.
            Messenger.Default.Send(new EditableItemsChangingMessage(executor, null));
        }

        public static void NotifyItemsChanged<T>(object executor, T item)
            where T : class, R3.Avalanche.Types.IGuiEditableItem
        {
            NotifyItemsChanged(executor, new[] { item });
        }

        public static void NotifyItemsChanged<T>(object executor, IEnumerable<T> items)
            where T : class, R3.Avalanche.Types.IGuiEditableItem
        {
            Messenger.Default.Send(new EditableItemsChangedMessage(executor, items));
        }

        /// <summary>
        /// Send a notification to select the specified items in the GUI
        /// </summary>
        public static void NotifyItemsSelectionRequest(object executor, IEnumerable<R3.Avalanche.Types.IGuiEditableItem> items)
        {
            Messenger.Default.Send(new EditableItemsSelectionRequest(executor, items));
        }
        

        public static void NotifyDocumentRefreshing(object executor)
        {
            Messenger.Default.Send(new DocumentRefreshingMessage(executor));
        }

        public static void NotifyDocumentRefreshed(object executor)
        {
            Messenger.Default.Send(new DocumentRefreshedMessage(executor));
        }

        public static void NotifyRefreshGUIRequired(this object executor)
        {
            Messenger.Default.Send(new RefreshGUIRequiredMessage(executor));
        }

        public static void NotifyDocumentReady(object executor)
        {
            Messenger.Default.Send(new DocumentReadyMessage(executor));
        }

        /// <summary>
        /// Example: with the list [A, B, C] and an update B2 sharing B's Guid, moveToEnd false
        /// gives [A, B2, C] and moveToEnd true gives [A, C, B2]. An update whose Guid is not in the
        /// list is appended.
        /// </summary>
        public static void UpdateOrAddToList<T>(this List<T> itemList, T updatedItem, bool moveToEnd)
            where T : Client.Framework.ManagedItem
        {
            // Only the first item with a matching Guid is replaced; later items with the same Guid
            // stay in the list.
            T item = itemList.FirstOrDefault(o => o.Guid == updatedItem.Guid);
            int index = (item == null ? -1 : itemList.IndexOf(item));
            if (index >= 0)
            {
                itemList.RemoveAt(index);
                if (moveToEnd)
                    itemList.Add(updatedItem);
                else
                    itemList.Insert(index, updatedItem);
            }
            else
            {
                itemList.Add(updatedItem);
            }
        }
    }
}

/*
 * Defines the message objects that GUI parts pass to each other. There are plain notices about
 * document refresh and readiness, and messages that carry a list of editable items for change,
 * add, delete and selection. A further notice says that one item's view configuration changed.
 * Every message keeps the object given as its executor, and the item-carrying ones keep their own
 * list copy of the items.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Types;

namespace R3.Avalanche.Client
{
    public abstract class AvalancheUIMessage
    {
        /// <summary>
        /// The setter is private and only the constructor assigns it, so it stays fixed once the
        /// message is created.
        /// </summary>
        public object Executor { get; private set; }
        protected AvalancheUIMessage(object executor) {
            Executor = executor;
        }
    }

    public class DocumentRefreshingMessage : AvalancheUIMessage
    {
        public DocumentRefreshingMessage(object executor) : base(executor) { }
    }
    public class DocumentRefreshedMessage : AvalancheUIMessage
    {
        public DocumentRefreshedMessage(object executor) : base(executor) { }
    }
    public class RefreshGUIRequiredMessage : AvalancheUIMessage
    {
        public RefreshGUIRequiredMessage(object executor) : base(executor) { }
    }
    public class DocumentReadyMessage : AvalancheUIMessage
    {
        public DocumentReadyMessage(object executor) : base(executor) { }
    }

    public abstract class EditableItemsMessage : AvalancheUIMessage
    {
        public List<IGuiEditableItem> Items { get; private set; }
        /// <summary>
        /// The items are copied into a new List, so later changes to the caller's collection are
        /// not seen. A null sequence leaves Items null rather than empty.
        /// </summary>
        protected EditableItemsMessage(object executor, IEnumerable<IGuiEditableItem> items)
            : base(executor)
        {
            Items = items != null ? new List<IGuiEditableItem>(items) : null;
        }
    }

    public class EditableItemsChangingMessage : EditableItemsMessage 
    { 
        public EditableItemsChangingMessage(object executor, IEnumerable<IGuiEditableItem> items)
            : base(executor, items) { }
    }
    public class EditableItemsChangedMessage : EditableItemsMessage 
    {
        public EditableItemsChangedMessage(object executor, IEnumerable<IGuiEditableItem> items)
            : base(executor, items) { }
    }

    public class EditableItemsChangeRequest : EditableItemsMessage
    {
        public EditableItemsChangeRequest(object executor, IEnumerable<IGuiEditableItem> items)
            : base(executor, items) { }
        /// <summary>
        /// The params overload lets callers list items directly. Calling it with no items yields an
        /// empty list, not null.
        /// </summary>
        public EditableItemsChangeRequest(object executor, params IGuiEditableItem[] items)
            : base(executor, items) { }
    }
    public class EditableItemsAddRequest : EditableItemsMessage
    {
        public EditableItemsAddRequest(object executor, IEnumerable<IGuiEditableItem> items)
            : base(executor, items) { }
        public EditableItemsAddRequest(object executor, params IGuiEditableItem[] items)
            : base(executor, items) { }
    }
    public class EditableItemsDeleteRequest : EditableItemsMessage
    {
        public EditableItemsDeleteRequest(object executor, IEnumerable<IGuiEditableItem> items)
            : base(executor, items) { }
        public EditableItemsDeleteRequest(object executor, params IGuiEditableItem[] items)
            : base(executor, items) { }
    }

    /// <summary>
    /// Unlike the other requests it has no params overload, so callers must pass a sequence.
    /// </summary>
    public class EditableItemsSelectionRequest : EditableItemsMessage
    {
        public EditableItemsSelectionRequest(object executor, IEnumerable<IGuiEditableItem> items)
            : base(executor, items) { }
    }

    public class EditableItemViewConfigurationChangedMessage : AvalancheUIMessage
    {
        /// <summary>
        /// Identifies the item by its Type and Guid instead of carrying item objects. Both
        /// properties stay settable after construction, unlike the members of the other messages.
        /// </summary>
        public EditableItemViewConfigurationChangedMessage(object executor, Type itemType, Guid itemId) : base (executor)
        {
            ItemId = itemId;
            ItemType = itemType;
        }

        public Guid ItemId { get; set; }
        public Type ItemType { get; set; }
    }
}

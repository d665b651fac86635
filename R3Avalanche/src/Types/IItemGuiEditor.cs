using System;
using System.Windows.Forms;
using R3.Avalanche.Client;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A single editor that can be activated for any type of item that can be edited,
    /// so that a single area of the GUI can do the editing
    /// </summary>
    public interface IItemGuiEditor : IGuiViewer
    {
        /// <summary>
        /// Handlers see the item as it was before the change, since this fires just before
        /// OnItemChanged.
        /// </summary>
        event EventHandler OnItemChanging;           // Raised just before an item's contents are changed
        event EventHandler OnItemChanged;            // Raised whenever a user changed the contents of an item
    }

}

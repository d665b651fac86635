/*
 * Holds the selection before a change and a proposed selection that event handlers can replace
 * through the public ProposedSelection setter.
 */
using System;

namespace R3.Avalanche.Types
{
    public class SelectionChangingEventArgs : EventArgs
    {
        public Guid[] SelectionBefore { get; private set; }
        public Guid[] ProposedSelection { get; set; }
        public SelectionChangingEventArgs(Guid[] selectionBefore, Guid[] proposedSelection)
        {
            SelectionBefore = selectionBefore;
            ProposedSelection = proposedSelection;
        }
    }
}

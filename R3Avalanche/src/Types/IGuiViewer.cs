/*
 * Declares a GUI viewer that is both a control and a screen element, with a dialog-shown event,
 * prompting and scrolling settings, and Initialise and Shutdown.
 */
using System;

namespace R3.Avalanche.Types
{
    public interface IGuiViewer : IGuiControl, IScreenElement
    {
        event EventHandler OnBeforeDialogWindowShown;

        TextInputPromptingMethod UserTextInputPromptingMethod { get; set; }

        bool AutoScroll { get; set; }
        void Initialise();
        void Shutdown();
    }
}

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace R3.Avalanche.Client.Framework.Behaviors
{
    /// <summary>
    /// Keeps the element's ToolTip open beside it while it has the keyboard focus, so the
    /// translucent tool tip shows the whole text as it is typed; it closes when the focus leaves.
    /// </summary>
    public class TranslucentToolTipBehavior : Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.GotKeyboardFocus += handleGotKeyboardFocus;
            AssociatedObject.LostKeyboardFocus += handleLostKeyboardFocus;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.GotKeyboardFocus -= handleGotKeyboardFocus;
            AssociatedObject.LostKeyboardFocus -= handleLostKeyboardFocus;
            base.OnDetaching();
        }

        private void handleGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var toolTip = AssociatedObject.ToolTip as ToolTip;
            if (toolTip != null)
            {
                toolTip.PlacementTarget = AssociatedObject;
                toolTip.Placement = PlacementMode.Bottom;
                toolTip.IsOpen = true;
            }
        }

        private void handleLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var toolTip = AssociatedObject.ToolTip as ToolTip;
            if (toolTip != null)
            {
                toolTip.IsOpen = false;
            }
        }
    }
}

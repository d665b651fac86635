/*
 * Behavior that starts a link drag of an external-item key when the pointer leaves its element
 * while the left button, pressed on that element, is still down. A flag set on press and cleared
 * on release or on leaving ties the three mouse handlers together. The key comes from the
 * element's DataContext when it is an ITimelineDroppableViewModel; otherwise nothing is dragged.
 */
using R3.Avalanche.Client.Framework;
using R3.Avalanche.Types;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace R3.Avalanche.Client.Modules.ObjectivesV1.AssessmentExtensions.Editors.Inline
{
    public class DragExternalItemBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Set by a press on the element and cleared by a release on it or by the leave that starts
        /// the drag.
        /// </summary>
        private bool _isMouseDown;

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseLeftButtonDown += handleLeftButtonDown;
            AssociatedObject.MouseLeftButtonUp += handleLeftButtonUp;
            AssociatedObject.MouseLeave += handleMouseLeave;
        }

        private void handleMouseLeave(object sender, MouseEventArgs e)
        {
            // Set by a left press on the element and cleared by a left release on it or by leaving it.
            if (_isMouseDown)
            {
                // Cleared before the drag starts, so leaving the element again does not start a
                // second drag without a new press.
                _isMouseDown = false;
                var viewModel = AssociatedObject.DataContext as ITimelineDroppableViewModel;
                if (viewModel != null)
                {
                    var key = viewModel.CreateExternalItemKey();
                    // DoDragDrop blocks until the drop completes or is cancelled, and only the
                    // Link effect is offered to targets.
                    DragDrop.DoDragDrop(AssociatedObject, key, DragDropEffects.Link);
                }
            }
        }

        private void handleLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _isMouseDown = false;
        }

        private void handleLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isMouseDown = true;
        }

        /// <summary>
        /// Removes the same three handlers added in OnAttached, so a detached element no longer
        /// starts drags.
        /// </summary>
        protected override void OnDetaching()
        {
            AssociatedObject.MouseLeftButtonDown -= handleLeftButtonDown;
            AssociatedObject.MouseLeftButtonUp -= handleLeftButtonUp;
            AssociatedObject.MouseLeave -= handleMouseLeave;
            base.OnDetaching();
        }
    }
}

/*
 * Code-behind for an objective editor view that listens for item-selection messages while loaded.
 * When a message holds a ScenarioObjectiveV1 and this view is bound to a
 * ScenarioObjectiveV1ViewModel, it moves keyboard focus into descriptionEdit. Registration follows
 * the view's Loaded and Unloaded events.
 */
using GalaSoft.MvvmLight.Messaging;
using R3.Avalanche.Client.Framework;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace R3.Avalanche.Client.Modules.ObjectivesV1.DesignerExtensions.Editors
{
    public partial class ScenarioObjectiveV1EditorView : UserControl
    {
        
        public ScenarioObjectiveV1EditorView()
        {
            InitializeComponent();
            // Lets the view itself take keyboard focus.
            Focusable = true;
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Register<EditableItemsSelectionRequest>(this, handleItemsSelectionRequest);
        }

        private void View_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unregistering on unload keeps the messenger from invoking this handler for a view
            // that is off screen.
            Messenger.Default.Unregister<EditableItemsSelectionRequest>(this, handleItemsSelectionRequest);
        }

        /// <summary>
        /// Ignores requests with no items, views bound to other view models, and requests holding
        /// no ScenarioObjectiveV1; the first matching item is not checked against this view's own
        /// item.
        /// </summary>
        private void handleItemsSelectionRequest(EditableItemsSelectionRequest selectionRequest)
        {
            if (selectionRequest.Items == null)
            {
                return;
            }
            if (!(DataContext is ScenarioObjectiveV1ViewModel))
            {
                return;
            }
            if (selectionRequest.Items.OfType<ScenarioObjectiveV1>().FirstOrDefault() == null)
            {
                return;
            }
            // Deferred on the dispatcher so focus is set after the current message handling and
            // layout work complete.
            Dispatcher.InvokeAsync(() =>
            {
                // Made focusable first, because Keyboard.Focus does not move focus to an element
                // that cannot take it.
                descriptionEdit.Focusable = true;
                Keyboard.Focus(descriptionEdit);
            });
        }
    }
}

/*
 * Code-behind for an inline editor that flashes a new-item visual state on load and switches
 * between linked and unlinked states. On load, a new item jumps to the new-item state and then
 * animates to the not-new state. The linked state is re-evaluated from the
 * unlinkedVisibilityStateGuide element on load and on each visibility change of that element.
 * Transitions animate only once half a second has passed since construction.
 */
using R3.Avalanche.Client.Framework;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace R3.Avalanche.Client.Modules.ObjectivesV1.AssessmentExtensions.Editors.Inline
{
    public partial class AssessmentLessonV1InlineEditor : UserControl
    {
        /// <summary>
        /// Construction timestamp in UTC, compared against in the visibility handler to decide
        /// whether to animate.
        /// </summary>
        private DateTime _creationTime = DateTime.UtcNow;

        public AssessmentLessonV1InlineEditor()
        {
            InitializeComponent();

            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

			// Gives the linked state group an initial value before the guide or Loaded handlers
			// run.
			VisualStateManager.GoToState(this, LinkedState.Name, false);

            Loaded += (sender, args) =>
                          {
                              if (ViewModel.IsItemNew)
                              {
                                  VisualStateManager.GoToState(this, NewItemState.Name, false);
                                  // Runs after the current dispatcher work, so the new-item state
                                  // takes effect before the animated change to not-new.
                                  Dispatcher.InvokeAsync(() =>
                                                             {
                                                                 VisualStateManager.GoToState(this, NotNewItemState.Name, true);
                                                             });
                                  
                              }
							  refreshLinkedUI(animate: false);
                          };
        }

        public AssessmentLessonV1InlineEditorViewModel ViewModel
        {
            get { return DataContext as AssessmentLessonV1InlineEditorViewModel; }
        }

		private void unlinkedVisibilityStateGuide_Loaded(object sender, RoutedEventArgs e)
		{
			refreshLinkedUI(animate: false);
		}

		private void unlinkedVisibilityStateGuide_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			// Changes within 0.5 s of construction, such as those during initial layout, switch
			// without animation.
			refreshLinkedUI(animate: (DateTime.UtcNow - _creationTime > TimeSpan.FromSeconds(0.5)));
		}

		private void refreshLinkedUI(bool animate)
		{
			// An enabled guide selects UnlinkedState and a disabled one LinkedState.
			VisualStateManager.GoToState(this, unlinkedVisibilityStateGuide.IsEnabled ? UnlinkedState.Name : LinkedState.Name, animate);
		}
	}
}

/*
 * Code-behind for an inline editor that runs two visual-state groups. On load, a new item flashes
 * the new-item state and then animates to the not-new state. The linked and unlinked states follow
 * whether the unlinkedVisibilityStateGuide element is enabled, re-checked on load and whenever its
 * visibility changes. Those changes animate only after the first half second.
 */
using R3.Avalanche.Client.Framework;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace R3.Avalanche.Client.Modules.ObjectivesV1.AssessmentExtensions.Editors.Inline
{
    public partial class AssessmentImprovementV1InlineEditor : UserControl
    {
        /// <summary>
        /// Set when the control is constructed and used only to suppress animation for visibility
        /// changes during start-up.
        /// </summary>
        private DateTime _creationTime = DateTime.UtcNow;

        public AssessmentImprovementV1InlineEditor()
        {
            InitializeComponent();

            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

			// Starts in the linked state without animation, so the control has a defined state
			// before any guide event or Loaded fires.
			VisualStateManager.GoToState(this, LinkedState.Name, false);

            Loaded += (sender, args) =>
                          {
                              if (ViewModel.IsItemNew)
                              {
                                  VisualStateManager.GoToState(this, NewItemState.Name, false);
                                  // Deferred on the dispatcher so the new-item state is shown
                                  // before the animated transition away from it begins.
                                  Dispatcher.InvokeAsync(() =>
                                                             {
                                                                 VisualStateManager.GoToState(this, NotNewItemState.Name, true);
                                                             });

                              }
                              refreshLinkedUI(animate:false);
                          };
        }

        public AssessmentImprovementV1InlineEditorViewModel ViewModel
        {
            get { return DataContext as AssessmentImprovementV1InlineEditorViewModel; }
        }

        private void unlinkedVisibilityStateGuide_Loaded(object sender, RoutedEventArgs e)
		{
            refreshLinkedUI(animate: false);
		}

        private void unlinkedVisibilityStateGuide_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
			// For example, a change 0.2 s after construction switches instantly, while one at 0.7
			// s animates.
			refreshLinkedUI(animate:(DateTime.UtcNow - _creationTime > TimeSpan.FromSeconds(0.5)));
        }

        private void refreshLinkedUI(bool animate)
        {
            // The choice rests on the guide's IsEnabled, not on its visibility: enabled gives
            // UnlinkedState, disabled gives LinkedState.
            VisualStateManager.GoToState(this, unlinkedVisibilityStateGuide.IsEnabled ? UnlinkedState.Name : LinkedState.Name, animate);
        }
    }
}

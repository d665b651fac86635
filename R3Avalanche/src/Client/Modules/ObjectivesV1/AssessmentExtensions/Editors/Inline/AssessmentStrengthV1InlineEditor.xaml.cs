/*
 * Code-behind for an inline editor with two visual-state concerns. When loaded with a view model
 * that reports a new item, it jumps to the new-item state and then animates to the not-new state.
 * Its linked or unlinked state mirrors whether unlinkedVisibilityStateGuide is enabled, refreshed
 * on load and when the guide's visibility changes. Only changes after the first half second are
 * animated.
 */
using R3.Avalanche.Client.Framework;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace R3.Avalanche.Client.Modules.ObjectivesV1.AssessmentExtensions.Editors.Inline
{
    public partial class AssessmentStrengthV1InlineEditor : UserControl
    {
        /// <summary>
        /// Captured at construction to tell start-up visibility changes from later ones in the
        /// IsVisibleChanged handler.
        /// </summary>
        private DateTime _creationTime = DateTime.UtcNow;

        public AssessmentStrengthV1InlineEditor()
        {
            InitializeComponent();

            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

			// Sets the linked state up front so the group is never undefined before Loaded.
			VisualStateManager.GoToState(this, LinkedState.Name, false);

            Loaded += (sender, args) =>
                          {
                              if (ViewModel.IsItemNew)
                              {
                                  VisualStateManager.GoToState(this, NewItemState.Name, false);
                                  // Posted to the dispatcher so the animated move to the not-new
                                  // state starts after the new-item state is applied.
                                  Dispatcher.InvokeAsync(() =>
                                                             {
                                                                 VisualStateManager.GoToState(this, NotNewItemState.Name, true);
                                                             });

                              }
                              refreshLinkedUI(animate: false);
                          };
        }

        public AssessmentStrengthV1InlineEditorViewModel ViewModel
        {
            get { return DataContext as AssessmentStrengthV1InlineEditorViewModel; }
        }

        private void unlinkedVisibilityStateGuide_Loaded(object sender, RoutedEventArgs e)
		{
            refreshLinkedUI(animate: false);
		}

        private void unlinkedVisibilityStateGuide_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
			// A change at 0.3 s after construction is applied instantly, and one at 2 s is
			// animated.
			refreshLinkedUI(animate:(DateTime.UtcNow - _creationTime > TimeSpan.FromSeconds(0.5)));
        }

        private void refreshLinkedUI(bool animate)
        {
            // IsEnabled on the guide decides the state: true picks UnlinkedState, false picks
            // LinkedState.
            VisualStateManager.GoToState(this, unlinkedVisibilityStateGuide.IsEnabled ? UnlinkedState.Name : LinkedState.Name, animate);
        }
    }
}

/*
 * Code-behind for an inline editor that, on load, flashes the new-item visual state when its view
 * model marks the item as new. It then animates to the not-new state; the view model is read from
 * the DataContext.
 */
using R3.Avalanche.Client.Framework;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace R3.Avalanche.Client.Modules.ObjectivesV1.AssessmentExtensions.Editors.Inline
{
    public partial class AssessmentCorrectiveActionV1InlineEditor : UserControl
    {
        public AssessmentCorrectiveActionV1InlineEditor()
        {
            InitializeComponent();

            // The designer supplies no view model, so returning here keeps the Loaded handler from
            // reading IsItemNew on a null ViewModel.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            Loaded += (sender, args) =>
                          {
                              if (ViewModel.IsItemNew)
                              {
                                  VisualStateManager.GoToState(this, NewItemState.Name, false);
                                  // Queued on the dispatcher so the instant jump to the new state
                                  // is applied first, and the animated move out of it runs
                                  // afterwards.
                                  Dispatcher.InvokeAsync(() =>
                                                             {
                                                                 VisualStateManager.GoToState(this, NotNewItemState.Name, true);
                                                             });
                                  
                              }
                          };
        }

        public AssessmentCorrectiveActionV1InlineEditorViewModel ViewModel
        {
            get { return DataContext as AssessmentCorrectiveActionV1InlineEditorViewModel; }
        }

        
    }
}

/*
 * Hosts the objectives design view and lets the user drag capabilities onto objectives to move
 * them. The constructor builds the XAML, resolves the view model from the lifetime scope and makes
 * it the DataContext. Pressing the mouse on an objective or a capability starts a drag that
 * carries its view model. DragOver and Drop on an objective respond only to capability data: they
 * ask the view model whether the move is allowed, then perform it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Autofac;
using GalaSoft.MvvmLight.CommandWpf;
using R3.Avalanche.Client.Extensibility;
using R3.Avalanche.Client.Framework;
using R3.Avalanche.Client.Modules.ObjectivesV1;
using R3.Avalanche.Types;

namespace R3.Avalanche.Client.Framework
{
    /// <summary>
    /// Interaction logic for ObjectivesV1DesignEditor.xaml
    /// </summary>
    public partial class ObjectivesV1DesignEditor : ExtensionEditorBaseWpf
    {
        private readonly ObjectivesV1DesignEditorViewModel _viewModel;

        public ObjectivesV1DesignEditor(ILifetimeScope lifetimeScope)
            :
            base(lifetimeScope)
        {
            // Builds the element tree from XAML. The view model assigned below then becomes the
            // DataContext that its bindings inherit.
            InitializeComponent ();

            _viewModel = _lifetimeScope.Resolve<ObjectivesV1DesignEditorViewModel>();

            this.DataContext = _viewModel;
        }

        /// <summary>
        /// Nothing happens when the document becomes ready; all setup is done in the constructor.
        /// </summary>
        protected override void handleDocumentReady()
        {
        }

        private void ObjectiveView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The dragged item comes from the sender's DataContext. A sender that is not a
            // FrameworkElement throws here, and any other kind of DataContext simply skips the
            // drag.
            ScenarioObjectiveV1ViewModel vm = (sender as FrameworkElement).DataContext as ScenarioObjectiveV1ViewModel;

            if (vm != null)
            {
                // DoDragDrop blocks until the drop completes or is cancelled. The drag and drop
                // handlers in this class accept only capability data, so an objective dropped onto
                // another objective is not moved by them.
                DragDrop.DoDragDrop(this, vm, DragDropEffects.Copy | DragDropEffects.Move);
            }
        }

        private void CapabilityView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ScenarioCapabilityV1ViewModel vm = (sender as FrameworkElement).DataContext as ScenarioCapabilityV1ViewModel;

            if (vm != null)
            {
                DragDrop.DoDragDrop(this, vm, DragDropEffects.Copy | DragDropEffects.Move);
            }
        }

        private void ObjectiveView_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(ScenarioCapabilityV1ViewModel)))
            {
                ScenarioObjectiveV1ViewModel destination = (sender as FrameworkElement).DataContext as ScenarioObjectiveV1ViewModel;
                ScenarioCapabilityV1ViewModel source = (ScenarioCapabilityV1ViewModel)e.Data.GetData(typeof(ScenarioCapabilityV1ViewModel));

                // Effects is widened only when the target is an objective and the view model
                // allows the move; otherwise it is left as it arrived.
                if (destination != null && _viewModel.CanMoveCapabilityToObjective(source.Capability.Guid, destination.Objective.Guid))
                {
                    e.Effects = DragDropEffects.All;
                }
            }
        }

        private void ObjectiveView_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(ScenarioCapabilityV1ViewModel)))
            {
                ScenarioObjectiveV1ViewModel destination = (sender as FrameworkElement).DataContext as ScenarioObjectiveV1ViewModel;
                ScenarioCapabilityV1ViewModel source = (ScenarioCapabilityV1ViewModel)e.Data.GetData(typeof(ScenarioCapabilityV1ViewModel));

                // Both Guids go to the view model, which performs the move. A target whose
                // DataContext is not an objective is ignored.
                if (destination != null)
                {
                    _viewModel.MoveCapabilityToObjective(source.Capability.Guid, destination.Objective.Guid);
                }
            }
        }
    }
}

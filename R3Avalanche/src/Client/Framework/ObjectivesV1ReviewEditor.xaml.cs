/*
 * Code-behind for an editor view that resolves its view model from the Autofac lifetime scope and
 * sets it as the DataContext. Two link clicks switch an instructions panel between the
 * InstructionsVisible and InstructionsClosed visual states.
 */
using System.Windows;
using Autofac;

namespace R3.Avalanche.Client.Framework
{
    /// <summary>
    /// Interaction logic for ObjectivesV1ReviewEditor.xaml
    /// </summary>
    public partial class ObjectivesV1ReviewEditor : ExtensionEditorBaseWpf
    {
        private readonly ObjectivesV1ReviewEditorViewModel _viewModel;

        public ObjectivesV1ReviewEditor(ILifetimeScope lifetimeScope)
            : base(lifetimeScope)
        {
            InitializeComponent();

            // Starts with the instructions shown; passing false skips transitions, so the first
            // render is already in that state.
            VisualStateManager.GoToState(this, InstructionsVisible.Name, false);

            _viewModel = lifetimeScope.Resolve<ObjectivesV1ReviewEditorViewModel>();
            this.DataContext = _viewModel;
        }

        #region instructions

        private void understoodLink_Click(object sender, RoutedEventArgs e)
        {
            VisualStateManager.GoToState(this, InstructionsClosed.Name, true);
        }

        private void helpLink_Click(object sender, RoutedEventArgs e)
        {
            VisualStateManager.GoToState(this, InstructionsVisible.Name, true);
        }

        #endregion instructions
    }
}

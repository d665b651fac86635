/*
 * Code-behind for the exercise details editor. It resolves its view model from the Autofac
 * lifetime scope and binds it as the DataContext.
 */
using System.Windows.Controls;
using Autofac;
using R3.Avalanche.Client.Extensibility;
using R3.Avalanche.Client.Framework;
using R3.Avalanche.Types;
using R3.Avalanche.Client.Editor;
using R3.Avalanche.Client.Screens.SessionMarking;

namespace R3.Avalanche.Client.Screens.SessionMarking
{
    public partial class ExerciseDetailsV1Editor : ExtensionEditorBaseWpf
    {
        private readonly ExerciseDetailsV1EditorViewModel _viewModel;

        /// <summary>
        /// This constructor leaves the view model null and the DataContext unset, and it does not
        /// register for document-ready messages.
        /// </summary>
        public ExerciseDetailsV1Editor()
        {
            InitializeComponent();
        }

        public ExerciseDetailsV1Editor(ILifetimeScope lifetimeScope)
            : base(lifetimeScope)
        {
            InitializeComponent();

            // It is resolved after the base constructor runs, so the messenger registration is
            // already in place.
            _viewModel = lifetimeScope.Resolve<ExerciseDetailsV1EditorViewModel>();
            DataContext = _viewModel;
        }
    }
}

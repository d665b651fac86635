/*
 * Exposes the exercise contact editor's view model as a dependency property. Whenever the property
 * changes, the change callback copies the new value into the DataContext so the XAML bindings
 * follow it.
 */
using System.Windows;

using R3.Avalanche.Client.Framework;

namespace R3.Avalanche.Client.Modules.ObjectivesV1
{
	/// <summary>
	/// Interaction logic for ExerciseContactV1Editor.xaml
	/// </summary>
	public partial class ExerciseContactV1Editor : ExtensionEditorBaseWpf
	{
		public static readonly DependencyProperty ViewModelProperty =
			DependencyProperty.Register("ViewModel", typeof(ExerciseContactV1EditorViewModel), typeof(ExerciseContactV1Editor), new PropertyMetadata(handleViewModelChanged));

		/// <summary>
		/// Static callback registered in the property metadata. The as-cast skips senders of any
		/// other type, and a null new value clears the DataContext.
		/// </summary>
		private static void handleViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var editor = d as ExerciseContactV1Editor;

			if (editor != null)
				editor.DataContext = e.NewValue;
		}

		public ExerciseContactV1Editor()
		{
			InitializeComponent();
		}

        /// <summary>
        /// Storing the value through GetValue and SetValue, rather than in a field, lets bindings
        /// set it and runs the change callback.
        /// </summary>
        public ExerciseContactV1EditorViewModel ViewModel
        {
            get { return (ExerciseContactV1EditorViewModel)GetValue(ViewModelProperty); }
            set
            {
                SetValue(ViewModelProperty, value);
            }
        }
	}
}

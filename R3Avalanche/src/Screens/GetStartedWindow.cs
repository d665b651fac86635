using System.Collections.Generic;
using System.Windows;

using R3.Avalanche.Types;



namespace R3.Avalanche.Screens
{
	public partial class GetStartedWindow : Window, IMultipleChoiceDialog
	{
		public GetStartedWindow()
		{
			InitializeComponent();
		}

		#region IMultipleChoiceDialog
		/// <summary>
		/// 0 means exit, 1 automatic and 2 manual configuration; it stays 0 if the window is closed
		/// any other way.
		/// </summary>
		public int Result { get; private set; }
		public List<string> Options { get; set; }
		public string QuestionText
		{
			get { return questionLabel.Content.ToString(); }
			set { questionLabel.Content = value; }
		}
		#endregion

		private void autoConfigurationButton_Click(object sender, RoutedEventArgs e)
		{
			Result = 1;
			// close the window and signal that the user made a
			// selection and that selection is stored in Result
			DialogResult = true;
		}

		private void manualConfigurationButton_Click(object sender, RoutedEventArgs e)
		{
			Result = 2;
			// close the window and signal that the user made a
			// selection and that selection is stored in Result
			DialogResult = true;
		}

		private void exitButton_Click(object sender, RoutedEventArgs e)
		{
			Result = 0;
			// close the window and signal that the user canceled
			DialogResult = false;
		}
	}
}

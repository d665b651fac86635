using System;
using System.Windows.Forms;

namespace R3.Avalanche
{
	/// <summary>
	/// Creates a System.Windows.Forms.ApplicationContext class that allows multiple
	/// forms to signal application exit by closing.
	/// </summary>
	public class MultiFormApplicationContext : ApplicationContext
	{
		private System.Collections.ArrayList forms;

		/// <summary>
		/// Initializes a new instance of the MultiFormApplicationContext class.
		/// </summary>
		public MultiFormApplicationContext()
		{
			forms = new System.Collections.ArrayList();
		}

		/// <summary>
		/// Add a new form to the context.
		/// </summary>
		/// <param name="form">Form to add to the context.</param>
		public void AddForm(Form form)
		{
			// Wire up the Closed event of the incoming form
			// to the FormClosed method of this class.
			form.Closed += new EventHandler(OnFormClosed);
			// The exit check runs only from Closed, so the context stays alive until the first
			// added form is closed.
			form.Show();
			forms.Add(form);
		}

		private void OnFormClosed(Object sender, EventArgs e)
		{
			// Remove the closed form from the list of our forms.
			forms.Remove(sender);

 			// Closing one of several forms keeps the message loop running. Only the last tracked
 			// form ends it.
 			if (forms.Count == 0)
			{
				// When all forms are closed, end the app and exit the main thread.
				ExitThread();
			}
		}
	}
}

using System;
using System.Drawing;
using System.Windows.Forms;
using R3.Avalanche.Types;

namespace R3.Avalanche.Controls
{
	/// <summary>
	/// Any control which will be used as content in a speech bubble must provide this 
	/// interface to allow the bubble window to consume its directual suggestions about
	/// how much space the content requires.
	/// 
	/// The bubble form treats them in a slightly different way depending on whether the
	/// content control supports fixed or variable height..
	/// 
	/// If the control supports fixed height, the bubble will accept as much width as the
	/// content control suggests and set the width of the speech bubble to match it.
	/// 
	/// If the control does not support fixed height, the bubble will accept both whatever
	/// width and height the content suggests.
	/// </summary>
	public interface ISpeechBubbleContentProvider
	{
		/// <summary>
		/// Called if the content is invalidated to the extent that the entire control should be replaced
		/// </summary>
		event EventHandler OnContentControlChanged;

		/// <summary>
		/// Called if the content is only invalidated to the extent that its suggested size has changed
		/// </summary>
		event EventHandler OnContentSizeChanged;

		/// <summary>
		/// Gets the content control that the contentProvider is currently providing data for.
		/// </summary>
		Control ContentControl { get; }

		/// <summary>
		/// Gets the desired size of the content control
		/// </summary>
		Size ContentSize { get; }

	}
}

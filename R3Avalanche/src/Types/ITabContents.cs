using System;
using System.Drawing;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// R3.Avalanche.Client.IGuiComponent subtype allows an IGuiControl to provide a brief description of itself
	/// to show on a tab, returned when the IGuiComponent.ComponentAttachedToScreen() method is invoked
	/// on the implementor class.
	/// </summary>
	public interface ITabContents
	{
		/// <summary>
		/// A brief descriptive string for labeling the tab.
		/// </summary>
		string TabCaption { get; }

		/// <summary>
		/// An appropriate icon for displaying next to the tab.
		/// </summary>
		Image TabIcon { get; }

        /// <summary>
        /// Event to notify the tab container that branding for the contents has been changed.
        /// </summary>
	    event System.EventHandler OnTabBrandingChanged;
	}
}

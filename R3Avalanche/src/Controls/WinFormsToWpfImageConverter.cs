using System;
using System.Windows.Data;
using System.Drawing;
using System.Windows;

namespace R3.Avalanche.Controls
{
	/// <summary>
	/// A value converter for winforms image that can be bound to wpf's Image.Source property
	/// </summary>
	public class WinFormsToWpfImageConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
		{
			// A null value yields null. Any other non-Image value makes the cast throw.
			return WpfUtils.ConvertWinFormsImageToWPFImage( ( Image )value );	
		}
	

		public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
		{
			// One-way only; binding back to the source always throws.
			throw new System.InvalidOperationException();
		}

		#endregion
	}
}

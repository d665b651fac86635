using System;
using System.Windows;

namespace R3.Avalanche
{
	/// <summary>
	/// Provides access to all avalanche Library Styles
	/// </summary>
	public static class AvStyles
	{
		private static readonly ResourceDictionary _dictionary = new ResourceDictionary
		{
			Source = new Uri("pack://application:,,,/AvalancheSTApp;component/src/Avalanche Common Styles.xaml", UriKind.Absolute)
		};

		/// <summary>
		/// Style for an ButtonX
		/// </summary>
		public static Style ButtonX = (Style)_dictionary["ButtonX"];
		public static Style ButtonXClear = (Style)_dictionary["ButtonXClear"];
	}
}

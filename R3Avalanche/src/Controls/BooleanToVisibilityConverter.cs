using System;
using System.Windows;
using System.Windows.Data;

namespace R3.Avalanche.Controls
{
	/// <summary>
	/// Converts a Boolean variable to a Visibility enumeration.
	/// </summary>
	[Localizability(LocalizationCategory.NeverLocalize)]
	public sealed class BooleanToVisibilityConverter : IValueConverter
	{
		/// <summary>
		/// Shared instances, one for each combination of the two flags. Their properties have
		/// public setters, so changing one affects every user of that instance.
		/// </summary>
		public static readonly BooleanToVisibilityConverter Default = new BooleanToVisibilityConverter();
		public static readonly BooleanToVisibilityConverter Inverse = new BooleanToVisibilityConverter() { Inverted = true };
		public static readonly BooleanToVisibilityConverter KeepLayout = new BooleanToVisibilityConverter() { PreserveLayout = true };
		public static readonly BooleanToVisibilityConverter InverseKeepLayout = new BooleanToVisibilityConverter() { PreserveLayout = true, Inverted = true };

		/// <summary>
		/// Gets or sets a value indicating whether the converter should emit
		/// <see cref="Visibility.Collapsed"/> or <see cref="Visibility.Hidden"/>
		/// for false values.
		/// </summary>
		public bool PreserveLayout { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether true (to be visible) or false
		/// (to be visible) should be mapped to Visibility.Visible.
		/// </summary>
		public bool Inverted { get; set; }

		/// <summary>
		/// Converts a Boolean value to a Visibility enumeration.
		/// </summary>
		/// <param name="value">The value to convert. Values that are not Boolean are treated as <c>false</c>.</param>
		/// <param name="targetType">Ignored.</param>
		/// <param name="parameter">Ignored.</param>
		/// <param name="culture">Ignored.</param>
		/// <returns>
		/// If <see cref="Inverted"/> is <c>false</c>, <see cref="Visibility.Visible"/>
		/// if <c>true</c> or <see cref="Visibility.Collapsed"/> if
		/// <c>false</c>.
		/// If <see cref="Inverted"/> is <c>true</c>, <see cref="Visibility.Collapsed"/>
		/// if <c>true</c> or <see cref="Visibility.Visible"/> if
		/// <c>false</c>.
		/// </returns>
		public object Convert(object value, Type targetType, object parameter,
							  System.Globalization.CultureInfo culture)
		{
			// Anything that is not a boxed bool, including null, counts as false.
			bool b = false;
			if (value is bool)
				b = (bool)value;

			// With Inverted set, true maps to the hidden state, which is Hidden or Collapsed
			// depending on PreserveLayout.
			if (Inverted)
				return b ? hiddenVisibility : Visibility.Visible;
			else
				return b ? Visibility.Visible : hiddenVisibility;
		}

		/// <summary>
		/// Hidden keeps the element's layout space; Collapsed gives it up.
		/// </summary>
		Visibility hiddenVisibility
		{
			get { return PreserveLayout ? Visibility.Hidden : Visibility.Collapsed; }
		}

		/// <summary>
		/// Converts a Visibility enumeration to a Boolean value.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="targetType">Ignored.</param>
		/// <param name="parameter">Ignored.</param>
		/// <param name="culture">Ignored.</param>
		/// <returns>
		/// If <see cref="Inverted"/> is <c>false</c>, <c>true</c> if
		/// <see cref="Visibility.Visible"/> or <c>false</c> if
		/// <see cref="Visibility.Collapsed"/> or <see cref="Visibility.Hidden"/>.
		/// If <see cref="Inverted"/> is <c>true</c>, <c>true</c> if
		/// <see cref="Visibility.Collapsed"/> or <see cref="Visibility.Hidden"/> or
		/// <c>false</c> if <see cref="Visibility.Visible"/>.
		/// A value that is not Visibility yields <see cref="Inverted"/>.
		/// </returns>
		public object ConvertBack(object value, Type targetType, object parameter,
								  System.Globalization.CultureInfo culture)
		{
			// Hidden and Collapsed both map back to the same bool, so a round trip through Convert
			// and ConvertBack cannot tell them apart. The byte cast compares the same underlying
			// enum value as the plain comparison.
			if (value is Visibility)
				return Inverted ? (byte)(Visibility)value != (byte)Visibility.Visible
								: (Visibility)value == Visibility.Visible;
			else
				return Inverted ? true : false;
		}
	}
}

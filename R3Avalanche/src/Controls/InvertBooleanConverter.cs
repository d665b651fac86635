/*
 * WPF converter that negates a bool in both directions, so it is its own inverse for two-way
 * bindings; any value that is not a bool makes the cast throw.
 */
using System;
using System.Windows.Data;

namespace R3.Avalanche.Controls
{
  [ValueConversion( typeof(bool), typeof(bool) )]
  public class InvertBooleanConverter : IValueConverter
  {
    public static InvertBooleanConverter Default = new InvertBooleanConverter();

    public object Convert( object value, Type targetType, object parameter, 
      System.Globalization.CultureInfo culture)
    {
      return !(bool)value;
    }

    public object ConvertBack( object value, Type targetType, object parameter,
      System.Globalization.CultureInfo culture )
    {
      return !(bool)value;
    }
  }
}

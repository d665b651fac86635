/*
 * WPF converter that returns true when the bound double is below the string parameter, such as 3.5
 * against "5". The parameter is parsed on every call, and converting back always throws.
 */
using System;
using System.Windows.Data;

namespace R3.Avalanche.Controls
{
  [ValueConversion( typeof(double), typeof(String) )]
  public class IsLessThanConverter : IValueConverter
  {
    public object Convert( object value, Type targetType, object parameter,
      System.Globalization.CultureInfo culture )
    {
      if ( (double)value < double.Parse((string)parameter))
      {
        return true;
      }
      else
      {
        return false;
      }
    }

    public object ConvertBack( object value, Type targetType, object parameter,
      System.Globalization.CultureInfo culture )
    {
      throw new NotSupportedException();
    }
  }
}

/*
 * Wraps one bool in a WPF dependency property so it can be a binding target, and passes each
 * change on as a PropertyChanged notification for "Value".
 */
using R3.Avalanche.Client.Common;
using System.Windows;

namespace R3.Avalanche.Client.Framework
{
    /// <summary>
    /// Holds a bindable bool value and raises PropertyChanged whenever it changes.
    /// </summary>
    public class BoolBindingHelper : ViewModelBase
    {
        public bool Value
        {
            get { return (bool)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public static readonly DependencyProperty ValueProperty =
                 DependencyProperty.Register("Value", typeof(bool), typeof(BoolBindingHelper), new PropertyMetadata(false, PropertyChangedCallback));

        /// <summary>
        /// WPF calls this only when the stored value actually changes, so setting the same value
        /// again raises nothing.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BoolBindingHelper)d).RaisePropertyChanged("Value");
        }
    }
}

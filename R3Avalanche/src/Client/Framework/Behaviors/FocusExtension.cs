using System.Windows;

namespace R3.Avalanche.Client.Framework.Behaviors
{
    /// <summary>
    /// IsFocused, bound to a view model flag, moves the keyboard focus to the element when the
    /// flag becomes true.
    /// </summary>
    public static class FocusExtension
    {
        public static readonly DependencyProperty IsFocusedProperty =
            DependencyProperty.RegisterAttached("IsFocused", typeof(bool), typeof(FocusExtension),
                new FrameworkPropertyMetadata(false, handleIsFocusedChanged));

        public static bool GetIsFocused(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFocusedProperty, value);
        }

        private static void handleIsFocusedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;
            if (element != null && (bool)e.NewValue)
            {
                element.Focus();
            }
        }
    }
}

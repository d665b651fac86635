/*
 * Four dependency properties with CLR wrappers hold flags for one timeline item, so bindings and
 * triggers in its views update when a flag changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace R3.Avalanche.Client.Framework
{
    /// <summary>
    /// The element that holds one item on the designer's timeline. The item views inside it find
    /// it as their ancestor and bind to the item's state through it.
    /// </summary>
    public class TimelineViewModel : ContentControl
    {
        /// <summary>
        /// IsEditable starts true, while IsActive, IsNew and IsMarkedForRemoval start false.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register("IsEditable", typeof(bool), typeof(TimelineViewModel), new PropertyMetadata(true));

        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool), typeof(TimelineViewModel), new PropertyMetadata(false));

        public static readonly DependencyProperty IsNewProperty =
            DependencyProperty.Register("IsNew", typeof(bool), typeof(TimelineViewModel), new PropertyMetadata(false));

        public static readonly DependencyProperty IsMarkedForRemovalProperty =
            DependencyProperty.Register("IsMarkedForRemoval", typeof(bool), typeof(TimelineViewModel), new PropertyMetadata(false));

        /// <summary>
        /// The wrappers only call GetValue and SetValue. Bindings set values through the registered
        /// property and skip them, so code added here would not run for bound changes.
        /// </summary>
        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        public bool IsNew
        {
            get { return (bool)GetValue(IsNewProperty); }
            set { SetValue(IsNewProperty, value); }
        }

        public bool IsMarkedForRemoval
        {
            get { return (bool)GetValue(IsMarkedForRemovalProperty); }
            set { SetValue(IsMarkedForRemovalProperty, value); }
        }
    }
}

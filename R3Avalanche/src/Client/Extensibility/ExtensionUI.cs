/*
 * Defines an attached bool property, ExternalUndo, that, when set to true on a UI element, adds
 * Ctrl+Y and Ctrl+Z key bindings pointing at ApplicationCommands.NotACommand, and removes them
 * again when set back to false. Every value change goes through handleExternalUndoChanged into
 * setExternalUndo. GetExternalUndo and SetExternalUndo are the accessor pair that WPF and XAML use
 * for the attached property.
 */
using System.Linq;
using System.Windows;
using R3.Avalanche.Utils;
using System;
using System.Windows.Controls;
using System.Collections.Generic;
using R3.Avalanche.Types;
using R3.Avalanche.Client.Framework;
using System.Windows.Input;
using R3.Avalanche.Client.Common;

namespace R3.Avalanche.Client.Extensibility
{ 
    public class ExtensionUI : DependencyObject
    {
        #region ExternalUndo property

        /// <summary>
        /// Shared by every element that turns ExternalUndo on. The same instance is added to each
        /// element's InputBindings, and removing it later depends on that being the same object.
        /// </summary>
        static readonly KeyBinding disableControlYKeyBinding = new KeyBinding()
        {
            Key = Key.Y,
            Modifiers = ModifierKeys.Control,
            Command = ApplicationCommands.NotACommand
        };

        static readonly KeyBinding disableControlZKeyBinding = new KeyBinding()
        {
            Key = Key.Z,
            Modifiers = ModifierKeys.Control,
            Command = ApplicationCommands.NotACommand
        };

        /// <summary>
        /// The default is false, and WPF runs the callback only when the value actually changes.
        /// Setting true twice therefore does not add the bindings twice.
        /// </summary>
        public static readonly DependencyProperty ExternalUndoProperty = 
            DependencyProperty.RegisterAttached("ExternalUndo", typeof(bool), typeof(ExtensionUI), 
            new PropertyMetadata(false, new PropertyChangedCallback(handleExternalUndoChanged)));

        private static void handleExternalUndoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement uiElement = d as UIElement;
            // Any target that is not a UIElement throws here, before InputBindings is touched.
            if (!(d is UIElement))
                throw new Exception("ExtensionUI.ExternalUndo should only be set on classes that derive from FrameworkElement");

            setExternalUndo(uiElement, (bool)e.NewValue);
        }

        private static void setExternalUndo(UIElement uiElement, bool newValue)
        {
            // Turning the property on attaches both bindings and turning it off removes both, so
            // Ctrl+Y and Ctrl+Z are always enabled or disabled together.
            if (newValue)
            {
                uiElement.InputBindings.Add(disableControlYKeyBinding);
                uiElement.InputBindings.Add(disableControlZKeyBinding);
            }
            else
            {
                uiElement.InputBindings.Remove(disableControlYKeyBinding);
                uiElement.InputBindings.Remove(disableControlZKeyBinding);
            }
        }

        public static bool GetExternalUndo(DependencyObject d)
        {
            return (bool)d.GetValue(ExternalUndoProperty);
        }

        public static void SetExternalUndo(DependencyObject d, bool value)
        {
            d.SetValue(ExternalUndoProperty, value);
        }

        #endregion
    }
}

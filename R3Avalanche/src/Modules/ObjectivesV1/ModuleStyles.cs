/*
 * Loads this module's XAML resource dictionary once from its pack URI and exposes its
 * TitledWindowBorder style.
 */
using System;
using System.Windows;

namespace R3.Avalanche.Modules.ObjectivesV1 {
    public static class ModuleStyles {
        private static readonly ResourceDictionary _dictionary
            = new ResourceDictionary {
                Source =
                    new Uri(
                        "pack://application:,,,/AvalancheSTApp;component/src/Modules/ObjectivesV1/ModuleStyles.xaml",
                        UriKind.Absolute)
            };

        /// <summary>
        /// Must stay below _dictionary: static initializers run in textual order, so reading it
        /// earlier would find null.
        /// </summary>
        public static Style TitledWindowBorder = (Style) _dictionary[nameof(TitledWindowBorder)];
    }
}

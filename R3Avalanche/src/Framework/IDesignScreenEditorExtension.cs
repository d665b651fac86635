using System.Collections.Generic;
using R3.Avalanche.Plugin;
using R3.Avalanche.SimTypes;
using R3.Avalanche.SimVars;
using R3.Avalanche.Types;
using GalaSoft.MvvmLight.Ioc;

namespace R3.Avalanche.Framework
{
    /// <summary>
    /// The optional Avalanche Framework module has the ability to provide extra editors within the 
    /// Lookahead screen area or the new Inject screen area
    /// </summary>
    public interface IDesignScreenEditorExtension
    {
        /// <summary>
        /// Must be unique across all code in Avalanche
        /// </summary>
        string ExtensionId { get; }

        /// <summary>
        /// The screen element that will be placed in the main screen area. This is not the settings editor
        /// </summary>
        IScreenElement Editor { get; }

        /// <summary>
        /// The kind of area shared with other screen elements that is being extended by this extension
        /// </summary>
        ScenarioDesignerExtensionPoint ExtensionPoint { get; }

        /// <summary>
        /// The named screen area being extended.
        /// </summary>
        string AreaName { get; }

        /// <summary>
        /// This extension point will hide other features that use the same settings tab. Currently
        /// only used by the Teaching framework, so as to not double up on inject types that are
        /// for testing instead of learning
        /// </summary>
        IEnumerable<string> ReplacesAreas { get; }

        /// <summary>
        /// When <see cref="ExtensionPoint"/> is <see cref="ScenarioDesignerExtensionPoint.InjectTab"/> this caption should be set
        /// </summary>
        string FeatureCaption { get; }
    }
}

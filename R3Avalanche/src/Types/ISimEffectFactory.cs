using System;
using System.Collections.Generic;
using System.Xml;
using R3.Avalanche.Types;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Instantiates SimEffects and SimEffectEditors.
	/// This is used instead of reflection to create SimEffects on,
	/// possibly, the client-side.
	/// </summary>
	public interface ISimEffectFactory
	{
		/// <summary>
		/// Technical (stable) identifier for our critter
		/// </summary>
		string ProviderId { get; }

        /// <summary>
        /// Get a comprehensive list of the available SimEffect classes,
        /// with all of their metadata.
        /// </summary>
	    List<SimEffectInfo> SupportedEffects { get; }

		/// <summary>
		/// True iff effectType is supported.
		/// Does not accept iff the effect is unknown or there are effects that individually accept that type, or if the type is unknown..
		/// </summary>
		bool IsEffectSupported(Type effectType);

        /// <summary>
        /// True iff the effect of effectType is supported by this Provider.
        /// This could happen if the Provider finds an unknown effect type to work with, or if it's already known it doesn't
        /// operate on the Provider-specific attributes offered.
        /// </summary>
        bool IsEffectSupported(ISimEffect effect);

		/// <summary>
		/// Get all of the SimEffect classes that are assignable to the given type, and also the actual type itself, if it is indeed a SimEffect type.
		/// </summary>
		/// <returns>A list of compatible types that can be mixed in with filterType, whether it is a direct SimEffect or not</returns>
		List<SimEffectInfo> GetSupportedEffectsOfType(Type filterType);

        /// <summary>
        /// Instantiate one of these against a command-line entry, via reflection
        /// </summary>
        ISimEffect CreateEffect(Type effectType);

        /// <summary>
        /// Create a new SimEffect instance identified by a effect name, with a given UI component
        /// associated to that effect through its IFactory interface.
		/// The file import protocol passes in the target content environment which the effect can examine if needed to
		/// see where to move new files into the content area, or check if an effect even has file-based content at all.
        /// </summary>
        ISimEffect CreateEffect(string provider, string effectName, string xmlParameters, ScenarioFeatures scenarioFeatures, List<FileDetailsInfo> filesToImport);

	    /// <summary>
		/// Serialize a SimEffect into an XML fragment that can safely be ported from one place/content editing
		/// session/time to another. The content environment is passed in in case the effect needs to check details before
		/// deciding to add one of its .../... file import paths to exportedFiles.
		/// </summary>
		String ExportEffect(ISimEffect effect, XmlWriterSettings writerSettings, ScenarioFeatures scenarioFeatures, List<string> filesToExport);

		/// <summary>
		/// Instantiate the editor class for this effect type.
		/// </summary>
		ISimEffectEditor CreateEffectEditor(ISimEffect effect);
	}
}

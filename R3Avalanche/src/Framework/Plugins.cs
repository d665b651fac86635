using R3.Avalanche.Types;
using Autofac.Core;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace R3.Avalanche.Framework
{
	#region Avalanche Client Extension Points
	/// <summary>
	/// Each value names a place on the assessment screen where an extension's Editor can be
	/// inserted.
	/// </summary>
	public enum AssessmentScreenExtensionPoint
	{
		DockPanelLeft,
		ExerciseDetailsPage,
		CurrentSelectionTab,
	}
	
	/// <summary>
	/// ReplacesAreas holds area names, the same kind of value as AreaName, for core parts removed
	/// without replacement.
	/// </summary>
	public interface IAssessmentScreenEditorExtension
	{
		/// <summary>
		/// An arbitrary identifier for the plugin
		/// </summary>
		string ExtensionId { get; }

		/// <summary>
		/// An area at which to display the screen element
		/// </summary>
		IScreenElement Editor { get; }

		/// <summary>
		/// Which area to insert the editor into.
		/// </summary>
		AssessmentScreenExtensionPoint ExtensionPoint { get; }

		/// <summary>
		/// The top node for the extension ... references to other extension components
		/// in the same extension can use this identifier too.
		/// </summary>
		string AreaName { get; }

		/// <summary>
		/// The plugin can specify a list of other parts of the core DLL to remove without replacing
		/// </summary>
		IEnumerable<string> ReplacesAreas { get; }

		/// <summary>
		/// For things like tabs, the area name is not generally user friendly...
		/// </summary>
		string FeatureCaption { get; }

		/// <summary>
		/// The plugin can declare which scenario types it supports
		/// </summary>
		IEnumerable<ScenarioType> SupportedScenarioTypes { get; }

		/// <summary>
		/// The plugin can declare which exercise framework ids it supports
		/// </summary>
		IEnumerable<string> SupportedExerciseFrameworkIds { get; }
	}
	#endregion
}

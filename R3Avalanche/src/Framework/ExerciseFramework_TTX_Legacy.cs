using Autofac;
using R3.Avalanche.Types;
using R3.Avalanche.Client.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using R3.Avalanche.Client.Modules.ObjectivesV1;

namespace R3.Avalanche.Framework
{
	/// <summary>
	/// The legacy tabletop exercise framework, retired in favour of the advanced framework
	/// </summary>
	public class ExerciseFramework_TTX_Legacy : Module, IExerciseFramework
	{
		#region Implementation of IExerciseFramework

		/// <summary>
		/// A unique identifier for this exercise framework
		/// </summary>
		public string FrameworkId
		{
			// Only the exercise-details editor lists this id. The objectives review editor does
			// not appear under this framework.
			get { return "Standard"; }
		}

		/// <summary>
		/// The name of this exercise framework shown to the user
		/// </summary>
		public string FrameworkName
		{
			get { return "Avalanche TTX Legacy"; }
		}

		/// <summary>
		/// The name of the category this exercise framework shown to the user;
		/// Use the value "_Default" to have the framework automatically placed in the "Other Exercise Frameworks" category
		/// </summary>
		public string FrameworkCategory
		{
			// "_Default" places this framework in the "Other Exercise Frameworks" category.
			get { return "_Default"; }
		}

		/// <summary>
		/// If the framework has been retired and replaced by a newer version,
		/// this value contains the <see cref="FrameworkId"/> that should be used instead
		/// </summary>
		public string SupercededByFrameworkId
		{
			// Names "Advanced" as this framework's replacement, which marks it as retired.
			get { return "Advanced"; }
		}

		/// <summary>
		/// This exercise framework is applicable to which types of scenario?
		/// </summary>
		public IEnumerable<ScenarioType> SupportedScenarioTypes
		{
			get { return new[] { ScenarioType.TabletopExercise }; }
		}

		/// <summary>
		/// This information is used in the following placing on exercise frameworks on specific spots in the GUI:
		/// Menus: File / New From Framework
		/// Framework Selection screen 
		/// The ordering values are:
		/// -1.0 = Command In Charge
		/// 0.0 = Advanced
		/// 100.0 = Standard User
		/// 999.0 = Sample (ordered by Id looking for Samples)
		/// -Anything else- = Undefined
		/// </summary>
		public double SortPriority
		{
			// Same value as the HSEEP2013 framework, so both sit in the Standard User group.
			get { return 100; }
		}

		/// <summary>
		/// A series of localised strings that should be displayed to the user when this exercise framework is selected
		/// </summary>
		public IEnumerable<string> FeatureDescriptions
		{
			get
			{
				return new[]
				{
					"Assessment: Add neutral comments to exercise results",
					"Assessment: Add positive comments to exercise results",
					"Assessment: Add negative comments to exercise results",
					"Assessment: Add ideas to exercise results",
				};
			}
		}

		/// <summary>
		/// A list of keyed items that must appear in the scenario designer palette under normal operation;
		/// these may be the names of built-in features or of features implemented by a module.
		/// Additional valid values include:<br/>
		/// - Event types (use the overload of <c>ToString</c> method on <see cref="ScenarioEventType"/> enum type)<br/>
		/// - Custom event type shortnames<br/>
		/// - Scenario extension IDs (you must get these from the developer who wrote the custom scenario extension)<br/>
		/// </summary>
		public List<string> RequiredDesignerPaletteItems
		{
			get
			{
				// Same as the HSEEP2013 list but without SocialMedia.
				return new List<string>
				{
					ScenarioEventType.Timewarp.ToString(),
					ScenarioEventType.Information.ToString(),
					ScenarioEventType.Image.ToString(),
					ScenarioEventType.PlayVideo.ToString(),
					ScenarioEventType.PlayAudio.ToString(),
					ScenarioEventType.PhoneCall.ToString(),
					ScenarioEventType.Email.ToString(),
					ScenarioEventType.RadioInject.ToString(),
					ScenarioEventType.TextMessage.ToString(),
					ScenarioEventType.Discussion.ToString(),
					ScenarioEventType.Whiteboard.ToString(),
				};
			}
		}

		/// <summary>
		/// A list of keyed items that must appear in the assessment palette under normal operation;
		/// these may be the names of built-in features or of features implemented by a module
		/// </summary>
		public List<string> RequiredAssessmentPaletteItems
		{
			get
			{
				// Only standard_ items are listed. None of the objectivesv1_ strength, improvement
				// or lesson items appear in this framework.
				return new List<string>
				{
					"standard_ideas",
					"standard_negativecomment",
					"standard_positivecomment",
					"standard_neutralcomment",
					"standard_observation",
				};
			}
		}

		/// <summary>
		/// This exercise framework offers no preset capabilities
		/// </summary>
		public List<PresetTextGroupViewModel> CreatePresetCapabilitiesList(Action<string> addCapabilityPresetAction)
		{
			// Returns null rather than an empty list, so callers must check for null before using
			// the groups.
			return null;
		}

		#region Terminology Substitution

		public string GetTerminologySubstitution(string term)
		{
			// Pass-through: every term is shown as written.
			return term;
		}

		#endregion

		#endregion
	}

}

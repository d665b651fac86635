using Autofac;
using R3.Avalanche.Types;
using R3.Avalanche.Extensibility;
using R3.Avalanche.Client.Framework;
using R3.Avalanche.Client.Modules.ObjectivesV1;
using R3.Avalanche.Client.Modules;
using R3.Avalanche.Modules.ObjectivesV1.AssessmentExtensions.ReportExtensions;
using R3.Avalanche.Modules.ObjectivesV1.Reports;
using R3.Avalanche.Client.Screens.SessionMarking;
using System;
using System.Collections.Generic;
using System.Linq;

namespace R3.Avalanche.Framework
{
    /// <summary>
	/// A custom exercise framework for implementing TTX objectives evaluation based on HSEEP 2013 standard
	/// </summary>
	public class ExerciseFramework_TTX_Hseep2013 : Module, IExerciseFramework
	{
		#region Implementation of IExerciseFramework

		/// <summary>
		/// A unique identifier for this exercise framework
		/// </summary>
		public string FrameworkId
		{
			// Both editor extensions list this id in their SupportedExerciseFrameworkIds, so
			// changing it here removes the review and exercise-details editors from this
			// framework.
			get { return "HSEEP2013"; }
		}

		/// <summary>
		/// The name of this exercise framework shown to the user
		/// </summary>
		public string FrameworkName
		{
			get { return "HSEEP 2013 Standard (US)"; }
		}

		/// <summary>
		/// The name of the category this exercise framework shown to the user;
		/// Use the value "_Default" to have the framework automatically placed in the "Other Exercise Frameworks" category
		/// </summary>
		public string FrameworkCategory
		{
			get { return "International Standards"; }
		}

		/// <summary>
		/// If the framework has been retired and replaced by a newer version,
		/// this value contains the <see cref="FrameworkId"/> that should be used instead
		/// </summary>
		public string SupercededByFrameworkId
		{
			// Null means this framework is current and points to no replacement.
			get { return null; }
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
			// 100 puts this framework in the Standard User group of the ordering above.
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
					"Scenario Design: Define capabilities for each objective",
					"Scenario Design: Access to HSEEP 2013 preset capabilities list",
					"Scenario Design: Social media inject",
					"Assessment: Add comments to exercise results",
					"Assessment: Add strengths to exercise results",
					"Assessment: Add areas for improvement to exercise results",
					"Assessment: Add lessons learned to exercise results",
					"Assessment: Set the level of success for each capability",
					"Report: HSEEP 2013 AAR/Improvement Plan",
					"Report: Detailed Exercise Results and Evaluation Outcomes",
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
				// Unlike the legacy list, this list includes SocialMedia, which backs the "Social
				// media inject" feature description.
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
					ScenarioEventType.SocialMedia.ToString(),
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
				// The three objectivesv1_ keys must match the keys that ObjectivesV1Module uses
				// for its palette item registrations, or those items cannot be resolved by key.
				return new List<string>
				{
					"standard_neutralcomment",
					"standard_observation",
					"objectivesv1_strength",
					"objectivesv1_improvement",
					"objectivesv1_lesson",
				};
			}
		}

		/// <summary>
		/// Creates the groups of preset capability texts offered for this exercise framework
		/// </summary>
		public List<PresetTextGroupViewModel> CreatePresetCapabilitiesList(Action<string> addCapabilityPresetAction)
		{
			// Builds new group view models on every call, in a fixed order: Common, Prevent,
			// Protect, Respond, Recover. Each group receives the same action to run when one of
			// its presets is picked.
			var results = new List<PresetTextGroupViewModel>();

			results.Add(new PresetTextGroupViewModel(
				"Common Capabilities", new[]
				{
					"Planning",
					"Communications",
					"Community Preparedness and Participation",
					"Risk Management",
					"Intelligence and Information Sharing and Dissemination",
				}, addCapabilityPresetAction));

			results.Add(new PresetTextGroupViewModel("Prevent Mission Capabilities", new[]
				{
					"Information Gathering and Recognition of Indicators and Warning",
					"Intelligence Analysis and Production",
					"Counter-Terror Investigation and Law Enforcement",
					"CBRNE Detection",
				}, addCapabilityPresetAction));

			results.Add(new PresetTextGroupViewModel("Protect Mission Capabilities", new[]
				{
					"Critical Infrastructure Protection",
					"Food and Agriculture Safety and Defense",
					"Epidemiological Surveillance and Investigation",
					"Laboratory Testing",
				}, addCapabilityPresetAction));

			results.Add(new PresetTextGroupViewModel("Respond Mission Capabilities", new[]
				{
					"On-Site Incident Management",
					"Emergency Operations Center Management",
					"Critical Resource Logistics and Distribution",
					"Volunteer Management and Donations",
					"Responder Safety and Health",
					"Emergency Public Safety and Security",
					"Animal Disease Emergency Support",
					"Environmental Health",
					"Explosive Device Response Operations",
					"Fire Incident Response Support",
					"WMD and Hazardous Materials Response and Decontamination",
					"Citizen Evacuation and Shelter-in-Place",
					"Isolation and Quarantine",
					"Search and Rescue (Land-Based)",
					"Emergency Public Information and Warning",
					"Emergency Triage and Pre-Hospital Treatment",
					"Medical Surge",
					"Medical Supplies Management and Distribution",
					"Mass Prophylaxis",
					"Mass Care (Sheltering, Feeding and Related Services)",
					"Fatality Management",
				}, addCapabilityPresetAction));

			results.Add(new PresetTextGroupViewModel("Recover Mission Capabilities", new[]
				{
					"Structural Damage Assessment",
					"Restoration of Lifelines",
					"Economic and Community Recovery",
				}, addCapabilityPresetAction));

			return results;
		}

		#region Terminology Substitution

		public string GetTerminologySubstitution(string term)
		{
			// The term comes back unchanged, so the review editor caption reads "Capability
			// Assessment" under this framework.
			return term;
		}

		#endregion

		#endregion
	}

	/// <summary>
	/// This <see cref="IAssessmentScreenEditorExtension"/> defines objectives items prior to types: strengths, improvements, and lessons.
	/// </summary>
	public class ObjectivesV1ReviewEditorExtension : IAssessmentScreenEditorExtension
	{
		private readonly ILifetimeScope _lifetimeScope;
		/// <summary>
		/// Used only to build FeatureCaption from the framework's terminology.
		/// </summary>
		private IExerciseFramework _exerciseFramework;

		public ObjectivesV1ReviewEditorExtension(ILifetimeScope lifetimeScope, IExerciseFramework exerciseFramework)
		{
			_lifetimeScope = lifetimeScope;
			_exerciseFramework = exerciseFramework;
		}

		/// <summary>
		/// A unique ID for this extension; developer proprietary
		/// </summary>
		public string ExtensionId
		{
			// The id is the full type name, so renaming the class or moving its namespace changes
			// the id.
			get { return GetType().FullName; }
		}

		public IScreenElement Editor
		{
			// Resolved on every get. The editor is registered per lifetime scope, so gets within
			// one scope return the same instance.
			get { return _lifetimeScope.Resolve<ObjectivesV1ReviewEditor>(); }
		}

		public AssessmentScreenExtensionPoint ExtensionPoint
		{
			get { return AssessmentScreenExtensionPoint.DockPanelLeft; }
		}

		public string AreaName
		{
			get { return "ObjectivesV1Review"; }
		}

		public IEnumerable<string> ReplacesAreas
		{
			// The design extension replaces the same "SDA_Objectives" area, so the objectives area
			// is swapped on both the design and assessment screens.
			get { return new[] { "SDA_Objectives" }; }
		}

		/// <summary>
		/// The name of this extension shown to the author
		/// </summary>
		public string FeatureCaption
		{
			// With term "Capability" and a pass-through substitution, this gives "Capability
			// Assessment".
			get { return string.Format("{0} Assessment", _exerciseFramework.GetTerminologySubstitution("Capability")); }
		}

		/// <summary>
		/// This extension is applicable to which types of scenario?
		/// </summary>
		public IEnumerable<ScenarioType> SupportedScenarioTypes
		{
			get { return new[] { ScenarioType.TabletopExercise }; }
		}

		/// <summary>
		/// Exercise frameworks that this assessment extension should appear on (empty: all, null: none)
		/// </summary>
		public IEnumerable<string> SupportedExerciseFrameworkIds
		{
			get
			{
				// "Standard" is left out, so the legacy framework gets no review editor. Per the
				// summary above, an empty list would mean all frameworks and null would mean none.
				return new[]
				{
					"Advanced",
					"AusGov2016",
					"CDEM",
					"HSEEP2013",
					"UK2011"
				};
			}
		}

	}
	/// <summary>
	/// Defines an editor extension for defining the details of the exercise as a contact and exercise details.
	/// </summary>
	public class ExerciseDetailsV1EditorExtension : IAssessmentScreenEditorExtension
	{
		private readonly ILifetimeScope _lifetimeScope;

		public ExerciseDetailsV1EditorExtension(ILifetimeScope lifetimeScope)
		{
			_lifetimeScope = lifetimeScope;
		}

		/// <summary>
		/// A unique ID for this extension; developer proprietary
		/// </summary>
		public string ExtensionId
		{
			get { return GetType().FullName; }
		}

		public IScreenElement Editor
		{
			get { return _lifetimeScope.Resolve<ExerciseDetailsV1Editor>(); }
		}

		public AssessmentScreenExtensionPoint ExtensionPoint
		{
			get { return AssessmentScreenExtensionPoint.ExerciseDetailsPage; }
		}

		public string AreaName
		{
			get { return "ExerciseDetailsV1Editor"; }
		}

		public IEnumerable<string> ReplacesAreas
		{
			// Null: this editor adds a page and replaces no existing area.
			get { return null; }
		}

		/// <summary>
		/// The name of this extension shown to the author
		/// </summary>
		public string FeatureCaption
		{
			get { return "Exercise Details (After Action)"; }
		}

		/// <summary>
		/// This extension is applicable to which types of scenario?
		/// </summary>
		public IEnumerable<ScenarioType> SupportedScenarioTypes
		{
			get { return new[] { ScenarioType.TabletopExercise }; }
		}

		/// <summary>
		/// Exercise frameworks that this assessment extension should appear on (empty: all, null: none)
		/// </summary>
		public IEnumerable<string> SupportedExerciseFrameworkIds
		{
			get
			{
				// Unlike the review editor, this list includes "Standard", so the legacy framework
				// also shows the details page.
				return new[]
				{
					"Standard",
					"Advanced",
					"AusGov2016",
					"CDEM",
					"HSEEP2013",
					"UK2011"
				};
			}
		}
	}

	/// <summary>
	/// This extension is responsible for creating and editing objective and capabilities used to define scenario messages.
	/// </summary>
	public class ObjectivesV1DesignEditorExtension : IDesignScreenEditorExtension
	{
		private readonly ILifetimeScope _lifetimeScope;

		public ObjectivesV1DesignEditorExtension(ILifetimeScope lifetimeScope)
		{
			_lifetimeScope = lifetimeScope;
		}

		/// <summary>
		/// A unique ID for this extension; developer proprietary
		/// </summary>
		public string ExtensionId
		{
			get { return GetType().FullName; }
		}

		public IScreenElement Editor
		{
			get { return _lifetimeScope.Resolve<ObjectivesV1DesignEditor>(); }
		}

		public ScenarioDesignerExtensionPoint ExtensionPoint
		{
			get { return ScenarioDesignerExtensionPoint.SettingsTab; }
		}

		public string AreaName
		{
			get { return "ObjectivesV1"; }
		}

		public IEnumerable<string> ReplacesAreas
		{
			get { return new[] { "SDA_Objectives" }; }
		}

		/// <summary>
		/// The name of this extension shown to the designer
		/// </summary>
		public string FeatureCaption
		{
			// With no arguments, Format returns the text unchanged. Any brace added to it would
			// need escaping.
			get { return string.Format("Aims and Objectives"); }
		}
	}

	/// <summary>
	/// An Autofac module that registers the objectives features.
	/// </summary>
	public class ObjectivesV1Module : Module, IAvalancheModule
	{
		public string ExtensionId
		{
			// Module id; the assessment palette keys and area names in this file share the
			// ObjectivesV1 prefix.
			get { return "ObjectivesV1"; }
		}

		/// <summary>
		/// Override to add registrations to the container.
		/// </summary>
		/// <remarks>
		/// Note that the ContainerBuilder parameter is unique to this module.
		/// </remarks>
		/// <param name="builder">The builder through which components can be
		/// registered.</param>
		protected override void Load(ContainerBuilder builder)
		{
			base.Load(builder);

			// -------------------- DESIGN -------------------

			builder.RegisterType<ObjectivesV1DesignController>().As<IDesignScreenControllerExtension>().AsSelf().InstancePerLifetimeScope();

			// Design Objectives V1
			builder.RegisterType<ObjectivesV1DesignEditorExtension>().As<IDesignScreenEditorExtension>().InstancePerLifetimeScope();
			builder.RegisterType<ObjectivesV1DesignEditor>().AsSelf().InstancePerLifetimeScope();
			builder.RegisterType<ObjectivesV1DesignEditorViewModel>().AsSelf().InstancePerLifetimeScope();
			// No lifetime is given, so Autofac's default applies and each resolve creates a new
			// instance. This is needed for one view model per objective or capability.
			builder.RegisterType<ScenarioObjectiveV1ViewModel>().AsSelf();
			builder.RegisterType<ScenarioCapabilityV1ViewModel>().AsSelf();

			// For scenario playback (participant guidebook / exercise guide)
			builder.RegisterType<ObjectivesV1ScenarioPlaybackExtension>().As<IScenarioPlaybackExtension>().AsSelf().InstancePerLifetimeScope();

			// for Assessments
			builder.RegisterType<ObjectivesV1ReviewController>().As<IAssessmentScreenControllerExtension>().AsSelf().InstancePerLifetimeScope();
			builder.RegisterType<ObjectivesV1ReviewEditorExtension>().As<IAssessmentScreenEditorExtension>().InstancePerLifetimeScope();

			// No lifetime is given, so each resolve creates a new provider.
			builder.RegisterType<ObjectivesV1ReportDataProviderExtension>().As<IReportDataProviderExtension>().AsSelf();
			builder.RegisterType<ExerciseDetailsV1EditorExtension>().As<IAssessmentScreenEditorExtension>().InstancePerLifetimeScope();

			// timeline extension
			builder.RegisterType<ObjectivesV1ReviewTimelineExtension>().As<IAssessmentScreenTimelineExtension>().InstancePerLifetimeScope();

			// mapping of items to editors.
			builder.RegisterType<AssessmentStrengthV1Editor>().Keyed<ITimelineItemEditor>(typeof(AssessmentStrengthV1TimelineItemViewModel));
			builder.RegisterType<AssessmentImprovementV1Editor>().Keyed<ITimelineItemEditor>(typeof(AssessmentImprovementV1TimelineItemViewModel));
			builder.RegisterType<AssessmentLessonV1Editor>().Keyed<ITimelineItemEditor>(typeof(AssessmentLessonV1TimelineItemViewModel));

			// timeline item editor view models
			builder.RegisterType<AssessmentStrengthV1EditorViewModel>().AsSelf();
			builder.RegisterType<AssessmentImprovementV1EditorViewModel>().AsSelf();
			builder.RegisterType<AssessmentLessonV1EditorViewModel>().AsSelf();

			// new screen elements
			builder.RegisterType<ObjectivesV1ReviewEditor>().AsSelf().InstancePerLifetimeScope();
			builder.RegisterType<ObjectivesV1ReviewEditorViewModel>().AsSelf().InstancePerLifetimeScope();
			builder.RegisterType<ExerciseDetailsV1Editor>().AsSelf().InstancePerLifetimeScope();
			builder.RegisterType<ExerciseDetailsV1EditorViewModel>().AsSelf().InstancePerLifetimeScope();
			builder.RegisterType<ExerciseContactV1EditorViewModel>().AsSelf();
			builder.RegisterType<ScenarioObjectiveV1ReviewEditorViewModel>().AsSelf();
			builder.RegisterType<ScenarioCapabilityV1ReviewEditorViewModel>().AsSelf();
			builder.RegisterType<UnlinkedItemsV1ReviewEditorViewModel>().AsSelf();

			// inline edit forms
			builder.RegisterType<AssessmentStrengthV1InlineEditorViewModel>().AsSelf();
			builder.RegisterType<AssessmentImprovementV1InlineEditorViewModel>().AsSelf();
			builder.RegisterType<AssessmentLessonV1InlineEditorViewModel>().AsSelf();
			builder.RegisterType<AssessmentCorrectiveActionV1InlineEditorViewModel>().AsSelf();

			// assessment palette items
			builder.RegisterType<AssessmentStrengthPaletteItem>().Keyed<IAssessmentPaletteItem>("objectivesv1_strength");
			builder.RegisterType<AssessmentImprovementPaletteItem>().Keyed<IAssessmentPaletteItem>("objectivesv1_improvement");
			builder.RegisterType<AssessmentLessonPaletteItem>().Keyed<IAssessmentPaletteItem>("objectivesv1_lesson");

			// report fields module
			builder.RegisterModule<ObjectivesV1ReportFieldsModule>();
		}

	}
}

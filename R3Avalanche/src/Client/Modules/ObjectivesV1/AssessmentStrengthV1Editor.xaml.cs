/*
 * Hosts the WPF editor tab for a strength item. The view model is resolved from the Autofac scope,
 * set as the DataContext, and given each item assigned to the editor. copyEditorsToItemInternal
 * writes the observation statement, capability level, capability id, time and login back onto the
 * wrapped AssessmentStrengthV1.
 */
using System;
using System.Drawing;

using Autofac;
using Autofac.Core;

using R3.Avalanche.Client.Editor;
using R3.Avalanche.Client.Framework;
using R3.Avalanche.Engine;
using R3.Avalanche.Properties;
using R3.Avalanche.Timeline;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;


namespace R3.Avalanche.Client.Modules.ObjectivesV1
{
	/// <summary>
	/// Interaction logic for AssessmentStrengthV1Editor.xaml
	/// </summary>
	public partial class AssessmentStrengthV1Editor : TimelineItemEditorBaseWpf
	{
		/// <summary>
		/// InitializeComponent must run before the DataContext is set so the XAML bindings have
		/// elements to attach to. The view model's dependencies come from the scope.
		/// </summary>
		public AssessmentStrengthV1Editor(ILifetimeScope lifetimeScope)
		{
			InitializeComponent();

			_lifetimeScope = lifetimeScope;
			_viewModel = lifetimeScope.Resolve<AssessmentStrengthV1EditorViewModel>();
			DataContext = _viewModel;
		}

		public override ITimelineItem Item
		{
			get
			{
				return base.Item;
			}
			set
			{
				base.Item = value;
				// Items of another type are turned into null by the as-cast, so the view model
				// shows no strength instead of throwing.
				_viewModel.Strength = value as AssessmentStrengthV1TimelineItemViewModel;
			}
		}

		private AssessmentStrengthV1TimelineItemViewModel myStrength
		{
			get
			{
				// If execution continues past a failed assert, the explicit cast throws
				// InvalidCastException.
				Devel.Assert(myItem is AssessmentStrengthV1TimelineItemViewModel, String.Format("Assessment strength editor was passed an item of type {0}", myItem.GetType().Name));
				return (AssessmentStrengthV1TimelineItemViewModel) myItem;
			}
		}

		public override string TabCaption
		{
			get { return "Selected Strength"; }
		}

		public override Image TabIcon
		{
			get
			{
				return DefaultIcons.TimelineIcons[TimelineIconIds.MarkingCorrect];
			}
		}

		protected override void copyItemToEditorsInternal()
		{
			_viewModel.Strength = myStrength;
		}
		protected override void copyEditorsToItemInternal()
		{
			// Edits go onto the model object inside the item view model, not onto the wrapper.
			var strength = myStrength.Strength;

			strength.ObservationStatement = _viewModel.ObservationStatement;
			strength.CapabilityLevel = _viewModel.CapabilityLevel;
			strength.CapabilityId = _viewModel.CapabilityId;
			strength.ObservationTime = _viewModel.ObservationTime;
			strength.AppliesToLogin = _viewModel.AppliesToLogin;
		}

		private readonly Autofac.ILifetimeScope _lifetimeScope;
		private readonly AssessmentStrengthV1EditorViewModel _viewModel;
	}
}

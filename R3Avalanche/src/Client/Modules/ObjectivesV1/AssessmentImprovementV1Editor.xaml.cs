/*
 * Hosts the WPF editor tab for an improvement item. The view model is resolved from the Autofac
 * scope and bound as the DataContext, and it receives each item assigned to the editor.
 * copyItemToEditorsInternal points the view model at the current item. copyEditorsToItemInternal
 * writes the edited observation statement, reference, analysis, capability, time and login back
 * onto the wrapped AssessmentImprovementV1.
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
	/// Interaction logic for AssessmentImprovementV1Editor.xaml
	/// </summary>
	public partial class AssessmentImprovementV1Editor : TimelineItemEditorBaseWpf
	{
		/// <summary>
		/// InitializeComponent runs first so the XAML elements exist before the DataContext is set.
		/// The view model comes from the container, which also supplies its dependencies.
		/// </summary>
		public AssessmentImprovementV1Editor(ILifetimeScope lifetimeScope)
		{
			InitializeComponent();

			_lifetimeScope = lifetimeScope;
			_viewModel = lifetimeScope.Resolve<AssessmentImprovementV1EditorViewModel>();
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
				// The as-cast yields null for any other item type, so the view model is cleared
				// instead of an exception being thrown.
				_viewModel.Improvement = value as AssessmentImprovementV1TimelineItemViewModel;
			}
		}

		private AssessmentImprovementV1TimelineItemViewModel myImprovement
		{
			get
			{
				// If the assert lets execution continue, the explicit cast below still throws
				// InvalidCastException for an item of the wrong type.
				Devel.Assert(myItem is AssessmentImprovementV1TimelineItemViewModel, String.Format("Assessment improvement editor was passed an item of type {0}", myItem.GetType().Name));
				return (AssessmentImprovementV1TimelineItemViewModel) myItem;
			}
		}

		public override string TabCaption
		{
			get { return "Selected Improvement"; }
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
			_viewModel.Improvement = myImprovement;
		}
		protected override void copyEditorsToItemInternal()
		{
			// Values are written onto the model object held by the item view model, not onto the
			// wrapper itself.
			var improvement = myImprovement.Improvement;

			improvement.ObservationStatement = _viewModel.ObservationStatement;
			improvement.Reference = _viewModel.Reference;
			improvement.Analysis = _viewModel.Analysis;
			improvement.CapabilityId = _viewModel.CapabilityId;
			improvement.ObservationTime = _viewModel.ObservationTime;
			improvement.AppliesToLogin = _viewModel.AppliesToLogin;
		}

		private readonly Autofac.ILifetimeScope _lifetimeScope;
		private readonly AssessmentImprovementV1EditorViewModel _viewModel;
	}
}

/*
 * Hosts the WPF editor tab for a lesson item. It resolves its view model from the Autofac scope,
 * binds it as the DataContext and passes each assigned item to it. copyEditorsToItemInternal
 * copies only the description, observation time and login back onto the wrapped
 * AssessmentLessonV1.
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
	/// Interaction logic for AssessmentLessonV1Editor.xaml
	/// </summary>
	public partial class AssessmentLessonV1Editor : TimelineItemEditorBaseWpf
	{
		/// <summary>
		/// Builds the XAML first, then binds the view model resolved from the supplied scope, so
		/// bindings attach to existing elements.
		/// </summary>
		public AssessmentLessonV1Editor(ILifetimeScope lifetimeScope)
		{
			InitializeComponent();

			_lifetimeScope = lifetimeScope;
			_viewModel = lifetimeScope.Resolve<AssessmentLessonV1EditorViewModel>();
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
				// A non-lesson item becomes null through the as-cast, leaving the view model with
				// no lesson rather than throwing.
				_viewModel.Lesson = value as AssessmentLessonV1TimelineItemViewModel;
			}
		}

		private AssessmentLessonV1TimelineItemViewModel myLesson
		{
			get
			{
				// The explicit cast that follows still throws for a mismatched item if the assert
				// does not halt execution.
				Devel.Assert(myItem is AssessmentLessonV1TimelineItemViewModel, String.Format("Assessment lesson editor was passed an item of type {0}", myItem.GetType().Name));
				return (AssessmentLessonV1TimelineItemViewModel) myItem;
			}
		}

		public override string TabCaption
		{
			get { return "Selected Lesson"; }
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
			_viewModel.Lesson = myLesson;
		}
		protected override void copyEditorsToItemInternal()
		{
			// The fields are written onto the underlying model object, not onto the timeline view
			// model that wraps it.
			var lesson = myLesson.Lesson;

			lesson.Description = _viewModel.Description;
			lesson.ObservationTime = _viewModel.ObservationTime;
			lesson.AppliesToLogin = _viewModel.AppliesToLogin;
		}

		private readonly Autofac.ILifetimeScope _lifetimeScope;
		private readonly AssessmentLessonV1EditorViewModel _viewModel;
	}
}

/*
 * Backs an inline editor for one lesson, adding a Description field to the shared observation-item
 * base; the lesson is looked up by id through the controller, and edits go through
 * RequestChangeItems.
 */
using System;

using Autofac;

using R3.Avalanche.Client.Extensibility;
using R3.Avalanche.Client.Modules.ObjectivesV1;

namespace R3.Avalanche.Client.Framework
{
	public class AssessmentLessonV1InlineEditorViewModel : ObjectivesV1ObservationItemEditorViewModelBase<AssessmentLessonV1>
	{
		public AssessmentLessonV1InlineEditorViewModel(ILifetimeScope lifetimeScope, ObjectivesV1ReviewController controller, AssessmentLessonV1 lesson)
			: base(lifetimeScope, controller, lesson)
		{
		}

		protected override AssessmentLessonV1 getItemFromDataModel(Guid itemId)
		{
			return _controller.GetLesson(itemId);
		}

		protected override void invalidateRelativeProperties()
		{
			RaisePropertyChanged(new[] { "LessonNumber",
										 "NumberText" });
		}

		protected override void invalidateOwnProperties()
		{
			// Raises the base's properties before this type's own list, so one call refreshes
			// every bound field.
			base.invalidateOwnProperties();
			RaisePropertyChanged(new[] { "Analysis",
										 "Description",
										 "Reference" });
		}

		public string Description
		{
			get
			{
				return ItemBeingEdited.Description;
			}
			set
			{
				this.RequestChangeItems(new[] { ItemBeingEdited }, s => s.Description = value);
			}
		}

		public bool IsAdvancedAssessmentEnabled
		{
			// Passed straight through from the controller on each read.
			get { return _controller.IsAdvancedAssessmentEnabled; }
		}
	}
}

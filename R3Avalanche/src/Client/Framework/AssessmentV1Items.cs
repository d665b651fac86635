/*
 * Data classes for assessment results: corrective actions, improvements, lessons and strengths.
 * Each of the last three also has a timeline view model. Each view model wraps one observation
 * through ObservationTimelineItemViewModelBase and supplies an icon id, a caption and a caption
 * colour. The caption is the kind of observation followed by its main text. Improvement captions
 * are red, and lesson and strength captions are teal.
 */
using System;
using System.Drawing;
using R3.Avalanche.Types;

namespace R3.Avalanche.Client.Framework
{
	public class AssessmentCorrectiveActionV1 : ManagedItem
	{
		/// <summary>
		/// New actions start today and are due one calendar month later. AddMonths clamps to the
		/// month's last day, so a start of 31 January gives 28 or 29 February.
		/// </summary>
		public AssessmentCorrectiveActionV1()
		{
			StartDate = DateTime.Today;
			CompletionDate = DateTime.Today.AddMonths(1);
		}

		public Guid ImprovementId { get; set; }
		public string Description { get; set; }
	    public string CapabilityElement { get; set; }
		public string PrimaryResponsibleOrganization { get; set; }
		public string OrganizationPointOfContact { get; set; }

		public DateTime StartDate { get; set; }
		public DateTime CompletionDate { get; set; }
        
        public int Priority { get; set; }
    }

	[Serializable]
	public class AssessmentImprovementV1 : ManagedObservationItem
	{
		public Guid CapabilityId { get; set; }
		public string ObservationStatement { get; set; }
		public string Reference { get; set; }
		public string Analysis { get; set; }

		public AssessmentImprovementV1()
		{
		}
	}

	public class AssessmentImprovementV1TimelineItemViewModel : ObservationTimelineItemViewModelBase<AssessmentImprovementV1>
	{
		public AssessmentImprovementV1TimelineItemViewModel(AssessmentImprovementV1 improvement)
			: base(improvement)
		{
		}

		/// <summary>
		/// The typed alias reads and replaces the same item the base class wraps, so timing and
		/// track follow any item assigned here.
		/// </summary>
		public AssessmentImprovementV1 Improvement
		{
			get { return ItemBeingWrapped; }
			set { ItemBeingWrapped = value; }
		}

		public override string IconNickname
		{
			get { return TimelineIconIds.MarkingImprovement; }
		}

		public override string LongCaption
		{
			get
			{
				// A null ObservationStatement still gives a readable caption: "Improvement: <No
				// details>".
				return "Improvement: " + (ItemBeingWrapped.ObservationStatement ?? "<No details>");
			}
		}

		public override Color LongCaptionColor
		{
			get { return Color.Red; }
		}
	}

	[Serializable]
	public class AssessmentLessonV1 : ManagedObservationItem
	{
		public Guid CapabilityId { get; set; }
		public string Description { get; set; }

		public AssessmentLessonV1()
		{
		}
	}

	public class AssessmentLessonV1TimelineItemViewModel : ObservationTimelineItemViewModelBase<AssessmentLessonV1>
	{
		public AssessmentLessonV1TimelineItemViewModel(AssessmentLessonV1 lesson)
			: base(lesson)
		{
		}

		public AssessmentLessonV1 Lesson
		{
			get { return ItemBeingWrapped; }
			set { ItemBeingWrapped = value; }
		}

		public override string IconNickname
		{
			get { return TimelineIconIds.MarkingLesson; }
		}

		public override string LongCaption
		{
			get
			{
				// The lesson caption uses Description, since lessons have no ObservationStatement.
				// A null value gives "Lesson: <No details>".
				return "Lesson: " + (ItemBeingWrapped.Description ?? "<No details>");
			}
		}

		public override Color LongCaptionColor
		{
			get { return Color.Teal; }
		}
	}

	[Serializable]
	public class AssessmentStrengthV1 : ManagedObservationItem
	{
		public Guid CapabilityId { get; set; }
		public string ObservationStatement { get; set; }
		public string CapabilityLevel { get; set; }

		public AssessmentStrengthV1()
		{
		}
	}

	public class AssessmentStrengthV1TimelineItemViewModel : ObservationTimelineItemViewModelBase<AssessmentStrengthV1>
	{
		public AssessmentStrengthV1TimelineItemViewModel(AssessmentStrengthV1 strength)
			: base(strength)
		{
		}

		public AssessmentStrengthV1 Strength
		{
			get { return ItemBeingWrapped; }
			set { ItemBeingWrapped = value; }
		}

		public override string IconNickname
		{
			get { return TimelineIconIds.MarkingStrength; }
		}

		public override string LongCaption
		{
			get
			{
				// Strength captions use the same null fallback as improvements, giving "Strength:
				// <No details>".
				return "Strength: " + (ItemBeingWrapped.ObservationStatement ?? "<No details>");
			}
		}

		public override Color LongCaptionColor
		{
			get { return Color.Teal; }
		}
	}
}

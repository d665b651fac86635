/*
 * Container for the assessment results of one exercise: strengths, improvements, lessons,
 * corrective actions, contacts, exercise details and per-capability ratings. The constructor
 * creates every collection and the details object, so a new instance has no null members.
 * DebugString lists the strengths, improvements and corrective actions, numbered from 1 within
 * each group. It does not list lessons, contacts or ratings. The allowed rating texts are fixed
 * strings on CapabilityRatingOptions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Client.Framework
{
	public class ObjectivesV1AssessmentData
	{
		public string DebugString
		{
			get
			{
				StringBuilder sb = new StringBuilder();

				// The short instance id tells apart dumps from different instances of this data.
				sb.AppendLine("Assessment Data " + DebugInstanceId);

				sb.AppendLine("Strengths: " + Strengths.Count);
				int i = 1;
				foreach (AssessmentStrengthV1 strength in Strengths)
				{
					// Numbering restarts at 1 for each group, so two strengths and one improvement
					// print 1, 2 and then 1.
					sb.AppendLine(string.Format("{0}: {1}", i++, strength.ObservationStatement));
				}

				sb.AppendLine("Improvements: " + Improvements.Count);
				i = 1;
				foreach (AssessmentImprovementV1 improvement in Improvements)
				{
					sb.AppendLine(string.Format("{0}: {1}", i++, improvement.ObservationStatement));
				}

				sb.AppendLine("Corrective actions: " + CorrectiveActions.Count);
				i = 1;
				foreach (AssessmentCorrectiveActionV1 correctiveAction in CorrectiveActions)
				{
					sb.AppendLine(string.Format("{0}: {1}", i++, correctiveAction.Description));
				}

				return sb.ToString();
			}
		}

		public string DebugInstanceId = GuidUtils.NewShortGuidString();

		public ObjectivesV1AssessmentData()
		{
			Strengths = new List<AssessmentStrengthV1>();
			Improvements = new List<AssessmentImprovementV1>();
			Lessons = new List<AssessmentLessonV1>();
			CorrectiveActions = new List<AssessmentCorrectiveActionV1>();
			Contacts = new List<ExerciseContactV1>();
			ExerciseDetails = new ExerciseDetailsV1();
			CapabilityRatings = new Dictionary<Guid, string>();
		}

		public ExerciseDetailsV1 ExerciseDetails { get; set; }

		public List<AssessmentStrengthV1> Strengths { get; set; }
		public List<AssessmentImprovementV1> Improvements { get; set; }
		public List<AssessmentLessonV1> Lessons { get; set; }
		public List<AssessmentCorrectiveActionV1> CorrectiveActions { get; set; }

		public List<ExerciseContactV1> Contacts { get; set; }
		/// <summary>
		/// Maps a capability's Guid to the text of its chosen rating.
		/// </summary>
		public Dictionary<Guid, string> CapabilityRatings { get; set; }

		/// <summary>
		/// The four options are listed from least to most severe.
		/// </summary>
		public static List<string> AvailableCapabilityRatingOptions = new List<string>()
			{
				CapabilityRatingOptions.WITHOUT_CHALLENGES_OPTION,
				CapabilityRatingOptions.SOME_CHALLENGES_OPTION,
				CapabilityRatingOptions.MAJOR_CHALLENGES_OPTION,
				CapabilityRatingOptions.UNABLE_TO_BE_PERFORMED_OPTION,
			};
	}

	public sealed class CapabilityRatingOptions
	{
		public static readonly string WITHOUT_CHALLENGES_OPTION = "Without challenges (P)";
		public static readonly string SOME_CHALLENGES_OPTION = "With some challenges (S)";
		public static readonly string MAJOR_CHALLENGES_OPTION = "With major challenges (M)";
		public static readonly string UNABLE_TO_BE_PERFORMED_OPTION = "Unable to be performed (U)";
	}
}

/*
 * Defines templates that each create new ScenarioEvent timeline items of one event type and say
 * which track zones such items may be placed on. The abstract base stores the event type and the
 * speak-synopsis flag. Its CreateTimelineItemFromTemplate builds a blank event, sets its initial
 * duration, then asks the overridable createDefaultContents and createDefaultCustomData hooks for
 * starting contents and custom data. Subclasses fix the event type in their constructors and
 * override the hooks, the zone check, the recommended zone or the icon where their kind of event
 * differs. The question and time-warp templates also replace item creation itself.
 */
using System;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	[Serializable]
	public abstract class ScenarioEventTemplate : ITimelineItemTemplate
	{
		protected ScenarioEventType eventType;
		protected bool speakSynopsis = true;

		/// <summary>
		/// Subclasses pass a fixed event type here; the field initializer of true for speakSynopsis
		/// is always overwritten by this argument.
		/// </summary>
		protected ScenarioEventTemplate(bool speakSynopsis, ScenarioEventType eventType)
		{
			this.speakSynopsis = speakSynopsis;
			this.eventType = eventType;
		}

		/// <summary>
		/// Default placement rule: Location, Role and Global zones are accepted with a null reason;
		/// every other zone, such as Control or Person, is refused with a resource message in
		/// reasonNotAllowed.
		/// </summary>
		public virtual bool AllowAddToZone(ScenarioEventZone zone, out string reasonNotAllowed)
		{
			if (zone == ScenarioEventZone.Location || zone == ScenarioEventZone.Role || zone == ScenarioEventZone.Global)
			{
				reasonNotAllowed = null;
				return true;
			}
			else
			{
				reasonNotAllowed = SimTypesResources.MSG_INJECTS_NOT_ALLOWED_ON_TRACK;
				return false;
			}
		}

		/// <summary>
		/// None means no zone is suggested; among these templates only branch point, control and
		/// time-warp name one.
		/// </summary>
		public virtual ScenarioEventZone RecommendedZone
		{
			get { return ScenarioEventZone.None; }
		}

		public virtual string IconNickname
		{
			get { return TimelineIconIds.Info; }
		}

		public virtual string TargetTimelineName
		{
			get { return "ScenarioRegion"; }
		}

		public bool SpeakSynopsis
		{
			get { return speakSynopsis; }
			set { speakSynopsis = value; }
		}

		public ScenarioEventType EventType
		{
			get { return eventType; }
		}

		/// <summary>
		/// Hook for starting contents; the base returns null, so the new event has no contents
		/// unless a subclass supplies them.
		/// </summary>
		protected virtual IScenarioEventContents createDefaultContents()
		{
			return null;
		}

		public virtual ITimelineItem CreateTimelineItemFromTemplate()
		{
			// String fields start empty rather than null, while ContentId starts null.
			ScenarioEvent temp = new ScenarioEvent()
			{
				EventType = this.EventType,
				Details = "",
				ContentId = null,
				Synopsis = "",
				SenderDescription = ""
			};
			temp.SetInitialDuration();
			temp.EventContents = createDefaultContents();

			// Custom data is applied only when the hook returns an object, so with the base hook
			// the event keeps whatever custom data ScenarioEvent gives it on creation.
			var customData = createDefaultCustomData();
			if (null != customData)
			{
				temp.SetCustomData(customData);
			}

			return temp;
		}

		protected virtual IScenarioInjectCustomData createDefaultCustomData()
		{
			return null;
		}
	}

	[Serializable]
	public class AudioEventTemplate : ScenarioEventTemplate
	{
		public AudioEventTemplate(bool speakSynopsis)
			: base(speakSynopsis, ScenarioEventType.PlayAudio)
		{
			//do nothing
		}
	}

	[Serializable]
	public class RadioInjectTemplate : ScenarioEventTemplate
	{
		public RadioInjectTemplate(bool speakSynopsis)
			: base(speakSynopsis, ScenarioEventType.RadioInject)
		{
			//do nothing
		}
	}

	[Serializable]
	public class DiscussionPointsInjectTemplate : ScenarioEventTemplate
	{
		public DiscussionPointsInjectTemplate(bool speakSynopsis)
			: base(speakSynopsis, ScenarioEventType.Discussion)
		{
			//do nothing
		}
	}

	[Serializable]
	public class WhiteboardInjectTemplate : ScenarioEventTemplate
	{
		/// <summary>
		/// Whiteboard templates never speak the synopsis, and each event they create starts with a
		/// new WhiteboardInjectData.
		/// </summary>
		public WhiteboardInjectTemplate()
			: base(false, ScenarioEventType.Whiteboard)
		{
			//do nothing
		}

		protected override IScenarioEventContents createDefaultContents()
		{
			return new WhiteboardInjectData();
		}
	}

	[Serializable]
	public class BranchPointTemplate : ScenarioEventTemplate
	{
		public BranchPointTemplate(bool speakSynopsis)
			: base(speakSynopsis, ScenarioEventType.BranchPoint)
		{
			//do nothing
		}

		/// <summary>
		/// Branch points are accepted only on the Control zone, the reverse of the base rule, which
		/// refuses Control.
		/// </summary>
		public override bool AllowAddToZone(ScenarioEventZone zone, out string reasonNotAllowed)
		{
			if (zone == ScenarioEventZone.Control)
			{
				reasonNotAllowed = null;
				return true;
			}
			else
			{
				reasonNotAllowed = SimTypesResources.MSG_BRANCH_POINTS_MUST_BE_ON_CONTROL_TRACK;
				return false;
			}
		}

		public override ScenarioEventZone RecommendedZone
		{
			get { return ScenarioEventZone.Control; }
		}

		public override string IconNickname
		{
			get { return TimelineIconIds.BranchPoint; }
		}
	}

	[Serializable]
	public class ControlEventTemplate : ScenarioEventTemplate
	{
		public ControlEventTemplate(bool speakSynopsis)
			: base(speakSynopsis, ScenarioEventType.Control)
		{
			//do nothing
		}

		/// <summary>
		/// Same Control-only rule as branch points, with a message specific to this event type.
		/// </summary>
		public override bool AllowAddToZone(ScenarioEventZone zone, out string reasonNotAllowed)
		{
			if (zone == ScenarioEventZone.Control)
			{
				reasonNotAllowed = null;
				return true;
			}
			else
			{
				reasonNotAllowed = SimTypesResources.MSG_SILENT_INJECTS_MUST_BE_ON_CONTROL_TRACK;
				return false;
			}
		}

		public override ScenarioEventZone RecommendedZone
		{
			get { return ScenarioEventZone.Control; }
		}

		public override string IconNickname
		{
			get { return TimelineIconIds.Control; }
		}
	}

	[Serializable]
	public class EmailEventTemplate : ScenarioEventTemplate
	{
		public EmailEventTemplate(bool speakSynopsis)
			: base(speakSynopsis, ScenarioEventType.Email)
		{
			//do nothing
		}

		protected override IScenarioEventContents createDefaultContents()
		{
			return new EmailData();
		}
	}

	[Serializable]
	public class FlashEventTemplate : ScenarioEventTemplate
	{
		public FlashEventTemplate(bool speakSynopsis)
			: base(speakSynopsis, ScenarioEventType.PlayFlash)
		{
			//do nothing
		}
	}

	[Serializable]
	public class PhoneCallEventTemplate : ScenarioEventTemplate
	{
		public PhoneCallEventTemplate(bool speakSynopsis)
			: base(speakSynopsis, ScenarioEventType.PhoneCall)
		{
			//do nothing
		}
	}

	[Serializable]
	public class QuestionEventTemplate : ScenarioEventTemplate
	{
		public QuestionEventTemplate(bool speakSynopsis)
			: base(speakSynopsis, ScenarioEventType.Question)
		{
			//do nothing
		}

		/// <summary>
		/// Runs the base creation, then replaces whatever createDefaultContents gave (null here)
		/// with a multiple-choice question holding placeholder text and three placeholder answers.
		/// </summary>
		public override ITimelineItem CreateTimelineItemFromTemplate()
		{
			ScenarioEvent temp = (ScenarioEvent)base.CreateTimelineItemFromTemplate();
			temp.EventContents = new MultipleChoiceQuestionContents("New Question",
				new string[] { "Answer 1", "Answer 2", "Answer 3" },
				-1);
			return temp;
		}
	}

	[Serializable]
	public class InformationEventTemplate : ScenarioEventTemplate
	{
		public InformationEventTemplate(bool speakSynopsis)
			: base(speakSynopsis, ScenarioEventType.Information)
		{
			//do nothing
		}
	}

	[Serializable]
	public class DiscussionEventTemplate : ScenarioEventTemplate
	{
		/// <summary>
		/// Shares the Discussion event type with DiscussionPointsInjectTemplate but always passes
		/// false for speakSynopsis.
		/// </summary>
		public DiscussionEventTemplate()
			: base(false/*speakSynopsis*/, ScenarioEventType.Discussion)
		{
			//do nothing
		}
	}

	[Serializable]
	public class TextMessageEventTemplate : ScenarioEventTemplate
	{
		public TextMessageEventTemplate(bool speakSynopsis)
			: base(speakSynopsis, ScenarioEventType.TextMessage)
		{
			//do nothing
		}

		protected override IScenarioEventContents createDefaultContents()
		{
			return new TextMessageData();
		}
	}

	[Serializable]
	public class TimewarpTemplate : ScenarioEventTemplate
	{
		public TimewarpTemplate(bool speakSynopsis)
			: base(speakSynopsis, ScenarioEventType.Timewarp)
		{
			//do nothing
		}

		/// <summary>
		/// Time warps are accepted only on the Global zone, one of the zones the base rule also
		/// allows.
		/// </summary>
		public override bool AllowAddToZone(ScenarioEventZone zone, out string reasonNotAllowed)
		{
			if (zone == ScenarioEventZone.Global)
			{
				reasonNotAllowed = null;
				return true;
			}
			else
			{
				reasonNotAllowed = SimTypesResources.MSG_TIMEWARPS_MUST_BE_ON_GLOBAL_TRACK;
				return false;
			}
		}

		public override ScenarioEventZone RecommendedZone
		{
			get { return ScenarioEventZone.Global; }
		}

		public override string IconNickname
		{
			get { return TimelineIconIds.Timewarp; }
		}

		/// <summary>
		/// Builds the event directly instead of calling the base, so it skips SetInitialDuration,
		/// the custom-data hook and the SenderDescription default, and always attaches a new
		/// TimeWarpContent.
		/// </summary>
		public override ITimelineItem CreateTimelineItemFromTemplate()
		{
			return new ScenarioEvent()
			{
				EventType = this.EventType,
				Details = "",
				ContentId = null,
				Synopsis = "",
				EventContents = new TimeWarpContent()
			};
		}
	}

	[Serializable]
	public class VideoEventTemplate : ScenarioEventTemplate
	{
		public VideoEventTemplate(bool speakSynopsis)
			: base(speakSynopsis, ScenarioEventType.PlayVideo)
		{
			// do Nothing
		}
	}

	[Serializable]
	public class ImageEventTemplate : ScenarioEventTemplate
	{
		public ImageEventTemplate(bool speakSynopsis)
			: base(speakSynopsis, ScenarioEventType.Image)
		{
			// do Nothing
		}
	}
}

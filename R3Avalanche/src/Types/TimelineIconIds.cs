/*
 * Holds the string nicknames of timeline icons as public static fields, in plain, history,
 * user-event, marking, simulation-generated and treatment-overlay groups. Two arrays at the end
 * collect the values: ALL_ICON_NICKNAMES takes every field except the five overlay flags, and
 * ALL_TREATMENT_OVERLAY_NICKNAMES takes those five. The arrays are built by static initializers
 * that run in textual order after the string fields, so they copy the values the fields hold when
 * the type is initialized. Because the fields are not readonly, a field can be reassigned later,
 * but neither array follows that change.
 */
namespace R3.Avalanche.Types
{
    /// <summary>
    /// Every member is static, so callers read the nicknames from the type; an instance carries no
    /// state.
    /// </summary>
    public class TimelineIconIds
    {
        /// <summary>
        /// This public parameterless constructor lets instances be created, though there are no
        /// instance members to use.
        /// </summary>
        public TimelineIconIds()
        {

        }
        /// <summary>
        /// In the base group each value equals its field name. BranchPoint is declared second, but
        /// ALL_ICON_NICKNAMES lists it after Discussion, so array order is not declaration order
        /// here.
        /// </summary>
        public static string Timewarp = "Timewarp";
        public static string BranchPoint = "BranchPoint";
        public static string Info = "Info";
        public static string Control = "Control";
        public static string Audio = "Audio";
        public static string Video = "Video";
        public static string Image = "Image";
        public static string Radio = "Radio";
        public static string Flash = "Flash";
        public static string PhoneCall = "PhoneCall";
        public static string Email = "Email";
        public static string TextMessage = "TextMessage";
        public static string Question = "Question";
        public static string Discussion = "Discussion";
        public static string Whiteboard = "Whiteboard";
        public static string SocialMedia = "SocialMedia";
        public static string Welcome = "Welcome";
        public static string Form = "Form";

        /// <summary>
        /// Each history value is the base value with a History prefix. The group covers every base
        /// icon except BranchPoint, which has no History field.
        /// </summary>
        public static string HistoryTimewarp = "HistoryTimewarp";
        public static string HistoryInfo = "HistoryInfo";
        public static string HistoryControl = "HistoryControl";
        public static string HistoryAudio = "HistoryAudio";
        public static string HistoryVideo = "HistoryVideo";
        public static string HistoryImage = "HistoryImage";
        public static string HistoryRadio = "HistoryRadio";
        public static string HistoryFlash = "HistoryFlash";
        public static string HistoryPhoneCall = "HistoryPhoneCall";
        public static string HistoryEmail = "HistoryEmail";
        public static string HistoryTextMessage = "HistoryTextMessage";
        public static string HistoryQuestion = "HistoryQuestion";
        public static string HistoryDiscussion = "HistoryDiscussion";
        public static string HistoryWhiteboard = "HistoryWhiteboard";
        public static string HistorySocialMedia = "HistorySocialMedia";
        public static string HistoryWelcome = "HistoryWelcome";
        public static string HistoryForm = "HistoryForm";

        /// <summary>
        /// SkippedEvent belongs to no group; ALL_ICON_NICKNAMES lists it right after HistoryForm.
        /// </summary>
        public static string SkippedEvent = "SkippedEvent";

        // ----------------------------------------------------------------------
        // User event icon nicknames
        // ----------------------------------------------------------------------
        public static string DiscussionPageView = "DiscussionPage";
        /// <summary>
        /// From DiscussionPageView on, several values differ from their field names:
        /// UserNotesSubmission holds "UserNotes" and UserPhoneCallStart holds "UserPhoneStart".
        /// Stored data and lookups see the value, so renaming a field leaves the key unchanged,
        /// while editing a value changes it.
        /// </summary>
        public static string UserNotesSubmission = "UserNotes";
        public static string UserAppInteraction = "UserApp";
        public static string UserVarUpdate = "UserVar";
        public static string UserPhoneCallStart = "UserPhoneStart";
        public static string UserPhoneCallRing = "UserPhoneRing";
        public static string UserPhoneCallAnswer = "UserPhoneAnswer";
        public static string UserPhoneCallEnd = "UserPhoneEnd";
        public static string UserRadioTransmit = "UserRadioTransmit";
        public static string UserVoiceSend = "UserVoiceSend";
        public static string UserEmailSend = "UserEmailSend";
        public static string UserTextSend = "UserTextSend";
        public static string UserVoiceOpen = "UserVoiceOpen";
        public static string UserEmailOpen = "UserEmailOpen";
        public static string UserTextOpen = "UserTextOpen";
        public static string UserChangeLocation = "UserChangeLocation";
        public static string UserAnswerQuestion = "UserAnswer";
        public static string UserBrowseProcedures = "UserProcedures";
        public static string UserBlueBoxSubmission = "UserBlueBoxSubmission";
        public static string UserWhiteboardSubmission = "UserWhiteboardSubmission";
        public static string UserMonitoringScreenshot = "UserMonitoringScreenshot";
        public static string UserMonitoringCameraSnapshot = "UserMonitoringCameraSnapshot";
        public static string UserMonitoringAudioSample = "UserMonitoringAudioSample";
        public static string AudioConferenceRecording = "AudioConferenceRecording";
        public static string UserTalks = "UserTalks";
        public static string RobotTalks = "RobotTalks";

        // ----------------------------------------------------------------------
        // Marking icon nicknames
        // ----------------------------------------------------------------------
        public static string MarkingComment = "MarkingComment";
        /// <summary>
        /// All eleven marking values match their field names and appear in ALL_ICON_NICKNAMES in
        /// declaration order.
        /// </summary>
        public static string MarkingLabel = "MarkingLabel";
        public static string MarkingPoints = "MarkingPoints";
        public static string MarkingLabelPoints = "MarkingLabelPoints";
        public static string MarkingCorrect = "MarkingCorrect";
        public static string MarkingIncorrect = "MarkingIncorrect";
        public static string MarkingIdeas = "MarkingIdeas";
        public static string MarkingObservation = "MarkingObservation";
        public static string MarkingStrength = "MarkingStrength";
        public static string MarkingImprovement = "MarkingImprovement";
        public static string MarkingLesson = "MarkingLesson";

        // ----------------------------------------------------------------------
        // Simulation-generated event icon nicknames
        // ----------------------------------------------------------------------
        public static string SimulationWarning = "SimulationWarning";
        /// <summary>
        /// The three simulation-generated values close ALL_ICON_NICKNAMES, in declaration order.
        /// </summary>
        public static string ArenaStateUpdate = "ArenaStateUpdate";
        public static string ApplicationStateLog = "ApplicationStateLog";

        // ----------------------------------------------------------------------
        // Treatment/OverlayIcons
        // ----------------------------------------------------------------------
        public static string WarningFlag = "WarningFlag";
        public static string ErrorFlag = "ErrorFlag";
        public static string ConditionsFlag = "ConditionsFlag";
        public static string SideEffectsFlag = "SideEffectsFlag";
        public static string CrossedOut = "CrossedOut";

        // ----------------------------------------------------------------------
        // ALL
        // ----------------------------------------------------------------------
        public static string[] ALL_ICON_NICKNAMES = new string[] { Timewarp, Info, Control, Audio, Video, Image, Radio,
                                                                   Flash, PhoneCall, Email, TextMessage, Question, Discussion,
                                                                   BranchPoint, Whiteboard, SocialMedia, Welcome, Form,
                                                                   HistoryTimewarp, HistoryInfo, HistoryControl, HistoryAudio, 
                                                                   HistoryVideo, HistoryImage, HistoryRadio, HistoryFlash,
                                                                   HistoryPhoneCall, HistoryEmail, HistoryTextMessage,
                                                                   HistoryQuestion, HistoryDiscussion, HistoryWhiteboard,
                                                                   HistorySocialMedia, HistoryWelcome, HistoryForm,
                                                                   SkippedEvent,
                                                                   DiscussionPageView, UserNotesSubmission, UserAppInteraction,
                                                                   UserVarUpdate, UserPhoneCallStart, UserPhoneCallRing, UserPhoneCallAnswer,
                                                                   UserPhoneCallEnd, UserRadioTransmit, UserVoiceSend, UserEmailSend, UserTextSend,
                                                                   UserVoiceOpen, UserEmailOpen, UserTextOpen, UserChangeLocation, UserAnswerQuestion,
                                                                   UserBrowseProcedures, UserBlueBoxSubmission, UserWhiteboardSubmission, UserMonitoringScreenshot,
                                                                   UserMonitoringCameraSnapshot, UserMonitoringAudioSample, AudioConferenceRecording, UserTalks, RobotTalks,
                                                                   MarkingComment, MarkingLabel, MarkingPoints, MarkingLabelPoints, MarkingCorrect,
                                                                   MarkingIncorrect, MarkingIdeas, MarkingObservation, MarkingStrength, MarkingImprovement, MarkingLesson,
                                                                   SimulationWarning, ArenaStateUpdate, ApplicationStateLog};
        /// <summary>
        /// Holds the five overlay values, copied when the type is initialized. The array is a
        /// shared, writable public static field, so a write to one of its elements is seen by every
        /// reader.
        /// </summary>
        public static string[] ALL_TREATMENT_OVERLAY_NICKNAMES = new string[] { WarningFlag, ErrorFlag, ConditionsFlag, SideEffectsFlag,
            CrossedOut };
    }

}

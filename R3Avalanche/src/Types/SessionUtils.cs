/*
 * Static helpers that describe and classify session states and derive names and storage locations
 * from a session id. The state switches turn a SessionState into user-facing text at different
 * levels of detail. A few predicates decide whether a session counts as closed, is rejoinable, or
 * is likely to hold logged history. The remaining helpers build conferencing room names, storage
 * keys and display names from ids, logins and role data. The two room-name converters share
 * GetPrefixConferenceGroup, so a name built by one can be taken apart by the other.
 */
using System;
using System.CodeDom.Compiler;
using System.Linq;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	public class SessionUtils
	{
		/// <summary>
		/// Lists fourteen states; ALL_ACTIVE_STATES below is this list without Closed,
		/// BeingAssessed, BeingDebriefed and Voided.
		/// </summary>
		public static SessionState[] ALL_SESSION_STATES =
			new[]
				{
					SessionState.PreparingForRejoin, SessionState.Enrolments, SessionState.AwaitStart, SessionState.Playing,
					SessionState.Paused, SessionState.Interrupted, SessionState.AwaitResume, SessionState.EndingSoon, SessionState.Closed,
					SessionState.BeingAssessed, SessionState.BeingDebriefed, SessionState.Voided, SessionState.Finalizing,
					SessionState.Uploading
					};

		public static SessionState[] ALL_ACTIVE_STATES =
			new[]
				{
					SessionState.PreparingForRejoin, SessionState.Enrolments, SessionState.AwaitStart, SessionState.Playing,
					SessionState.Paused, SessionState.Interrupted, SessionState.AwaitResume, SessionState.EndingSoon, SessionState.Finalizing, SessionState.Uploading
					};

		/// <summary>
		/// Gives the detailed status text. A state with no case here throws
		/// NotImplementedException, so a new SessionState value needs a case here and in
		/// SessionStateToSimpleExplanation.
		/// </summary>
		public static string SessionStateToString(SessionState state)
		{
			switch (state)
			{
				case SessionState.PreparingForRejoin:
					return "Preparing for rejoin";
				case SessionState.Enrolments:
					return "Awaiting enrolments";
				case SessionState.AwaitStart:
					return "Waiting for all users";
				case SessionState.Playing:
					return "Exercise in progress";
				case SessionState.Paused:
					return "Exercise paused";
				case SessionState.Interrupted:
					return "Exercise interrupted";
				case SessionState.AwaitResume:
					return "Ready to be resumed";
				case SessionState.EndingSoon:
					return "Accepting final submissions";
				case SessionState.Closed:
					return "Session is closed";
				case SessionState.BeingAssessed:
					return "Currently being assessed";
				case SessionState.BeingDebriefed:
					return "Currently being debriefed";
				case SessionState.Voided:
					return "Session has been voided";
				case SessionState.Uploading:
					return "Receiving final uploads from participants";
				case SessionState.Finalizing:
					return "Waiting for all participants to leave";
				default:
					throw new NotImplementedException("Unknown SessionState type for conversion to string: " + state);
			}
		}

		/// <summary>
		/// Folds the states into seven coarse labels; for example, EndingSoon, Uploading and
		/// Finalizing all read as Closing, while Closed reads as Closed.
		/// </summary>
		public static string SessionStateToSimpleExplanation(SessionState state)
		{
			switch (state)
			{
				case SessionState.PreparingForRejoin:
				case SessionState.Enrolments:
				case SessionState.AwaitStart:
				case SessionState.AwaitResume:
					return "Starting soon";
				case SessionState.Playing:
					return "In progress";
				case SessionState.Paused:
				case SessionState.Interrupted:
					return "Paused";
				case SessionState.EndingSoon:
				case SessionState.Uploading:
				case SessionState.Finalizing:
					return "Closing";
				case SessionState.Closed:
					return "Closed";
				case SessionState.BeingAssessed:
				case SessionState.BeingDebriefed:
					return "Being reviewed";
				case SessionState.Voided:
					return "Voided";
				default:
					throw new NotImplementedException("Unknown SessionState type for conversion to string: " + state);
			}
		}

		/// <summary>
		/// Checks the state against eight listed values, leaving out the pre-start states
		/// (PreparingForRejoin, Enrolments, AwaitStart) as well as Voided, Uploading and
		/// Finalizing.
		/// </summary>
		public static bool IsLikelyToHaveLoggedHistoryItems(SessionState state)
		{
			return Set<SessionState>.Contains(state,
			                                  SessionState.AwaitResume,
			                                  SessionState.BeingAssessed,
			                                  SessionState.BeingDebriefed,
			                                  SessionState.Closed,
			                                  SessionState.EndingSoon,
			                                  SessionState.Interrupted,
			                                  SessionState.Paused,
			                                  SessionState.Playing);
		}

		public static string CreateFastForwardSynopsis(DateTime currentTime, TimeSpan forwardTimeSpan)
		{
			// The sign only chooses between earlier and later; every threshold below compares
			// Duration(), the absolute length of the span.
			string whenText = forwardTimeSpan < TimeSpan.Zero ? "earlier" : "later";

			// - less than 1 minute; use "few seconds"
			if (forwardTimeSpan.Duration() < TimeSpan.FromMinutes(1))
				return string.Format("A few seconds {0}...", whenText);

			// - 1-10 minute; use "few minutes"
			if (forwardTimeSpan.Duration() < TimeSpan.FromMinutes(10))
				return string.Format("A few minutes {0}...", whenText);

			// Uses the Minutes component of the span, so 25 minutes 30 seconds gives "25 minutes
			// later...".
			if (forwardTimeSpan.Duration() < TimeSpan.FromHours(1))
			{
				int minutesForward = forwardTimeSpan.Duration().Minutes;
				minutesForward = (int) Math.Floor(minutesForward/1d);
				return string.Format("{0} minutes {1}...", minutesForward, whenText);
			}

			// Uses the Hours and Minutes components and drops the seconds: -2h05m40s gives "2
			// hours and 5 minutes earlier...", and exactly one hour gives "1 hour later...".
			if (forwardTimeSpan.Duration() < TimeSpan.FromDays(1))
			{
				int hoursForward = forwardTimeSpan.Duration().Hours;
				string hoursUnit = "hours";
				if (hoursForward == 1)
					hoursUnit = "hour";
				int minutesForward = forwardTimeSpan.Duration().Minutes;
				minutesForward = (int)Math.Floor(minutesForward / 1d);

				if (minutesForward == 0)
					return string.Format("{0} {1} {2}...", hoursForward, hoursUnit, whenText);
				else
					return string.Format("{0} {1} and {2} minutes {3}...", hoursForward, hoursUnit, minutesForward, whenText);
			}

			// - 24+ hours; use X days and time of day
			int daysForward = (int)Math.Floor(forwardTimeSpan.Duration().TotalDays);
			// The clock time adds the signed span to currentTime. For example, 27 hours forward
			// from 09:00 gives daysForward 1 and "1 day later at" 12:00, shown in the current
			// culture's short time format.
			DateTime time = currentTime + forwardTimeSpan;
			string dayUnit = "days";
			if (daysForward == 1)
				dayUnit = "day";

			return string.Format("{0} {1} {2} at {3}", daysForward, dayUnit, whenText, time.ToShortTimeString());
		}

		/// <summary>
		/// Compares p2 to p1 when used as a sort comparison, so the highest Id comes first.
		/// </summary>
		public static int SortSessionsById(SessionDetails p1, SessionDetails p2)
		{
			return p2.Id.CompareTo(p1.Id);
		}

		/// <summary>
		/// Most running states read In Progress, but Enrolments and Interrupted get their own
		/// labels and Closed is split by details.Assessed. A state with no case throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public static string GetShortDescriptionForDetails(SessionDetails details)
		{
			switch (details.State)
			{
				case SessionState.PreparingForRejoin:
				case SessionState.AwaitStart:
				case SessionState.Playing:
				case SessionState.Paused:
				case SessionState.AwaitResume:
				case SessionState.EndingSoon:
				case SessionState.Uploading:
				case SessionState.Finalizing:
					return "In Progress";

				case SessionState.Enrolments:
					return "Enrolling";

				case SessionState.BeingAssessed:
					return "Being Assessed";
				case SessionState.BeingDebriefed:
					return "Being Debriefed";
				case SessionState.Voided:
					return "Cancelled";
				case SessionState.Closed:
					return details.Assessed ? "Reviewed" : "Awaiting Review";

				case SessionState.Interrupted:
					return "Awaiting Resume";
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Falls back to the raw login when either role source is null, or when the role list gives
		/// no display text for the role id found.
		/// </summary>
		public static string GetDisplayNameForUserInSession(string login, IRoleList rolesAvailable, IRoleAssignments roleAssignments)
		{
			if (roleAssignments != null && rolesAvailable != null)
				return rolesAvailable.GetRoleDisplayText(roleAssignments.GetRoleIdForPerson(login, rolesAvailable)) ?? login;

			return login;
		}

		/// <summary>
		/// Session 42 gives SPS_42. GetLocalStorageSyncId puts its tag after the owner instead, so
		/// "owner1" gives owner1_LPS.
		/// </summary>
		public static string GetPluginSharedStorage(int sessionId)
		{
			return string.Format("SPS_{0}", sessionId);
		}

		public static string GetLocalStorageSyncId(string owner)
		{
			return string.Format("{0}_LPS", owner);
		}

		/// <summary>
		/// Interrupted counts as closed here even though ALL_ACTIVE_STATES includes it. Finalizing
		/// counts only when includeFinalizing is true, and any other state returns false.
		/// </summary>
		public static bool IsSessionClosed(SessionState sessionState, bool includeFinalizing)
		{
			switch (sessionState)
			{
				case SessionState.Interrupted:
				case SessionState.Closed:
				case SessionState.Voided:
					return true;
				case SessionState.Finalizing:
					return includeFinalizing;
			}

			return false;
		}
		/// <summary>
		/// Session 42 gives peerconf42, while GetConferencingManagerGroupId gives conf42, so the
		/// two names differ for the same session.
		/// </summary>
		public static string GetPeerNetworkRoomName(int sessionId)
		{
			return string.Format("peerconf{0}", sessionId);
		}

		public static string GetConferencingManagerGroupId(int sessionId)
		{
			return string.Format("conf{0}", sessionId);
		}

		/// <summary>
		/// Audio with group "red" gives ACM_gred.
		/// </summary>
		public static string ConvertGroupNameToRoomName(ConferencingGroupType confType, string groupName)
		{
			return string.Format("{0}{1}", GetPrefixConferenceGroup(confType), groupName);
		}

		public static string ConvertRoomNameToGroupName(ConferencingGroupType conf_type, string roomName)
		{
			string prefix = GetPrefixConferenceGroup(conf_type);
			// A room without this type's prefix yields an empty string; for example, ACM_gred read
			// as Camera gives "".
			if (!roomName.StartsWith(prefix))
				return "";

			return roomName.Substring(prefix.Length);
		}

		/// <summary>
		/// Each of the three types maps to a three-letter code followed by _g. Any other value
		/// throws ArgumentOutOfRangeException, and that exception also passes through both
		/// room-name converters.
		/// </summary>
		public static string GetPrefixConferenceGroup(ConferencingGroupType conferencingGroupType)
		{
			string prefix;
			switch (conferencingGroupType)
			{
				case ConferencingGroupType.Audio:
					prefix = "ACM";
					break;
				case ConferencingGroupType.Camera:
					prefix = "CCM";
					break;
				case ConferencingGroupType.Message:
					prefix = "MCM";
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			return string.Format("{0}_g", prefix);
		}

		/// <summary>
		/// Both locations use the session id as text and differ only in their storage category.
		/// </summary>
		public static ContentFileStorageLocation GetFileLocationForSession(int sessionId)
		{
			return new ContentFileStorageLocation(StorageContentCategory.ActiveSession, sessionId.ToString());
		}

		public static ContentFileStorageLocation GetFileLocationForAssessment(int sessionId)
		{
			return new ContentFileStorageLocation(StorageContentCategory.SessionAssessment, sessionId.ToString());
		}

		/// <summary>
		/// Expects roleAssignments to be non-null; a login whose role lookup returns null gives
		/// false.
		/// </summary>
		public static bool IsVideoConferencingSupportedForLogin(string login, IRoleAssignments roleAssignments, IRoleList rolesAvailable)
		{
			RoleSummary roleForUser = roleAssignments.GetRoleForPerson(login, rolesAvailable);

			return roleForUser != null && roleForUser.IsVideoConferencingSupported;
		}

		/// <summary>
		/// Checks to see if the specified session, in its current state, would allow the
		/// user to connect to it and interact with it in some way. For example, some types
		/// of scenario sessions would allow a user to rejoin when it's in the Paused state,
		/// but those same sessions would not allow someone to join if they weren't assigned
		/// to the session.
		/// </summary>
		/// <param name="roleAssignments">The role assignments for the session, or null if unknown</param>
		/// <param name="sessionState">The current state of the session.</param>
		/// <param name="userLogin">The user login name to be checked.</param>
		/// <returns>true if the session can be rejoined by the user at this time.</returns>
		public static bool IsSessionRejoinableByUser(RoleAssignments roleAssignments, SessionState sessionState, string userLogin)
		{
			if (roleAssignments == null) return false;
			bool userCanJoin = roleAssignments.IsUserAssignedAnyRoles(userLogin);
			// Only Playing, Paused and AwaitResume allow a rejoin; Interrupted, EndingSoon and the
			// pre-start states refuse it even for an assigned user.
			bool sessionRejoinable = Set<SessionState>.Contains(sessionState, SessionState.Playing, SessionState.Paused, SessionState.AwaitResume);
			return userCanJoin && sessionRejoinable;
		}
	}
}

/*
 * Defines the payloads used to report sim arena changes: SimArenaEventArgs carries a list of
 * ISimArenaUpdate objects, SimArenaUpdateFactory creates each kind of update, and each update
 * class here stores its data and answers two questions for ISimArenaUpdate, how to notify and
 * whether reassembly is required on rejoin. Every update class defined here returns InstantNotify.
 * An args object starts empty or with one update and grows through AddUpdate. Arrays, dictionaries
 * and state objects passed in are stored by reference, not copied, so later changes by the caller
 * show through.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Plugin;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	#region SimArenaEventArgs

	/// <summary>
	/// Updates returns the live list, so adding to it through the property changes this instance
	/// just as AddUpdate does.
	/// </summary>
	[Serializable]
	public class SimArenaEventArgs : EventArgs
	{
		#region Public Methods

		public SimArenaEventArgs()
		{
			updates = new List<ISimArenaUpdate>();
		}

		public SimArenaEventArgs(ISimArenaUpdate update)
		{
			updates = new List<ISimArenaUpdate>();
			updates.Add(update);
		}

		public void AddUpdate(ISimArenaUpdate update)
		{
			updates.Add(update);
		}

		#endregion

		#region Public Properties

		public List<ISimArenaUpdate> Updates
		{
			get { return updates; }
		}

		#endregion

		#region Private Variables

		private readonly List<ISimArenaUpdate> updates;

		#endregion
	}

	#endregion

	#region SimArenaUpdateFactory

	/// <summary>
	/// Each factory method only picks the concrete update class and, for variable and robot
	/// updates, the ModificationType; changed and added variable events differ only in Modified
	/// versus Added.
	/// </summary>
	public class SimArenaUpdateFactory
	{
		public static ISimArenaUpdate BuildVariablesChangedEvent(string[] variableNames)
		{
			return new SimArenaVariablesUpdate(ModificationType.Modified, variableNames);
		}

		public static ISimArenaUpdate BuildVariablesAddedEvent(string[] variableNames)
		{
			return new SimArenaVariablesUpdate(ModificationType.Added, variableNames);
		}

		/// <summary>
		/// Wraps the one login and its new location each in a one-element array, keeping both at
		/// index 0.
		/// </summary>
		public static ISimArenaUpdate BuildPeopleRelocatedEvent(string moverLogin, string moverNewLocation)
		{
			return new SimArenaParticipantLocationUpdate(new[] {moverLogin}, new[] {moverNewLocation});
		}

		public static ISimArenaUpdate BuildRobotChangedEvent(string robotId, string[] whoCanSeeIt, RobotSummary robotSummary)
		{
			return new SimArenaRobotUpdate(ModificationType.Modified, robotId, whoCanSeeIt, robotSummary);
		}

		public static ISimArenaUpdate BuildChannelSubscriptionChangedEvent(string channelId, string[] subscribers)
		{
			return new SimArenaChannelSubscriptionUpdate(channelId, subscribers);
		}

		/// <summary>
		/// The dictionary is keyed by source login, each value listing subscriber logins, and is
		/// passed through by reference.
		/// </summary>
		public static ISimArenaUpdate BuildCameraSourceUpdateEvent(Dictionary<string, string[]> subscribersLoginPerSourceLogin)
		{
			return new SimArenaCameraSourceUpdate(subscribersLoginPerSourceLogin);
		}

		public static ISimArenaUpdate BuildCameraSourceGroupChatChangedEvent(bool enabled)
		{
			return new SimArenaCameraGroupChatUpdate(enabled);
		}

		public static ISimArenaUpdate BuildOpinionListUpdateEvent(OpinionListState opinionList)
		{
			return new SimArenaOpinionListUpdate(opinionList);
		}

		public static ISimArenaUpdate BuildAppCommandExecuted(AppCommand command)
		{
			return new SimArenaAppCommandExecuted(command);
		}
	}

	#endregion

	#region SimArenaChannelSubscriptionUpdate

	/// <summary>
	/// Among the update classes defined here, channel subscription, camera source and camera group
	/// chat updates return true for RequireReassemblyOnRejoin; whiteboard, app command and opinion
	/// list updates return false.
	/// </summary>
	[Serializable]
	public class SimArenaChannelSubscriptionUpdate : ISimArenaUpdate
	{
		public readonly string ChannelId;
		public readonly string[] Subscribers;

		public SimArenaChannelSubscriptionUpdate(string channelId, string[] subscribers)
		{
			ChannelId = channelId;
			Subscribers = subscribers;
		}

		#region ISimArenaEvent Members

		public SimArenaNotificationMode NotifyMode
		{
			get { return SimArenaNotificationMode.InstantNotify; }
		}

		public bool RequireReassemblyOnRejoin
		{
			get { return true; }
		}

		#endregion
	}

	#endregion

	#region SimArenaWhiteboardUpdate

	/// <summary>
	/// SimArenaUpdateFactory has no method for this class, so it is constructed directly.
	/// </summary>
	[Serializable]
	public class SimArenaWhiteboardUpdate : ISimArenaUpdate
	{
		public readonly string OwnerLogin;
		public readonly int BoardNumber;
		public readonly ModificationType ModificationType;
		public readonly WhiteboardState BoardState;

		public SimArenaWhiteboardUpdate(string ownerLogin, int boardNumber, ModificationType modificationType, WhiteboardState boardState)
		{
			OwnerLogin = ownerLogin;
			BoardNumber = boardNumber;
			ModificationType = modificationType;
			BoardState = boardState;
		}

		#region ISimArenaEvent Members

		public SimArenaNotificationMode NotifyMode
		{
			get { return SimArenaNotificationMode.InstantNotify; }
		}

		public bool RequireReassemblyOnRejoin
		{
			get { return false; }
		}

		#endregion
	}

	#endregion

	#region SimArenaCameraSourceUpdate

	[Serializable]
	public class SimArenaCameraSourceUpdate : ISimArenaUpdate
	{
		public readonly Dictionary<string, string[]> SubscribersLoginPerSourceLogin;

		public SimArenaCameraSourceUpdate(Dictionary<string, string[]> subscribersLoginPerSourceLogin)
		{
			SubscribersLoginPerSourceLogin = subscribersLoginPerSourceLogin;
		}

		#region ISimArenaEvent Members

		public SimArenaNotificationMode NotifyMode
		{
			get { return SimArenaNotificationMode.InstantNotify; }
		}

		public bool RequireReassemblyOnRejoin
		{
			get { return true; }
		}

		#endregion
	}

	#endregion

	#region SimArenaAppCommandExecuted

	/// <summary>
	/// Holds the command in a private field exposed read-only, unlike the public readonly fields of
	/// the other update classes.
	/// </summary>
	[Serializable]
	public class SimArenaAppCommandExecuted : ISimArenaUpdate
	{
		private AppCommand appCommand;

		public SimArenaAppCommandExecuted(AppCommand appCommand)
		{
			this.appCommand = appCommand;
		}

		public AppCommand AppCommand
		{
			get { return appCommand; }
		}

		#region ISimArenaEvent Members

		public SimArenaNotificationMode NotifyMode
		{
			get { return SimArenaNotificationMode.InstantNotify; }
		}

		public bool RequireReassemblyOnRejoin
		{
			get { return false; }
		}

		#endregion
	}

	#endregion

	#region SimArenaCameraGroupChatUpdate

	/// <summary>
	/// Carries only the enabled flag for the camera group chat.
	/// </summary>
	[Serializable]
	public class SimArenaCameraGroupChatUpdate : ISimArenaUpdate
	{
		private bool enabled;

		public SimArenaCameraGroupChatUpdate(bool enabled)
		{
			this.enabled = enabled;
		}

		public bool Enabled
		{
			get { return enabled; }
		}

		#region ISimArenaEvent Members

		public SimArenaNotificationMode NotifyMode
		{
			get { return SimArenaNotificationMode.InstantNotify; }
		}

		public bool RequireReassemblyOnRejoin
		{
			get { return true; }
		}

		#endregion
	}

	#endregion

	#region SimArenaOpinionListUpdate

	/// <summary>
	/// Holds the OpinionListState object by reference.
	/// </summary>
	[Serializable]
	public class SimArenaOpinionListUpdate : ISimArenaUpdate
	{
		public readonly OpinionListState OpinionList;

		public SimArenaOpinionListUpdate(OpinionListState opinionList)
		{
			OpinionList = opinionList;
		}

		#region ISimArenaEvent Members

		public SimArenaNotificationMode NotifyMode
		{
			get { return SimArenaNotificationMode.InstantNotify; }
		}

		public bool RequireReassemblyOnRejoin
		{
			get { return false; }
		}

		#endregion
	}

	#endregion
}

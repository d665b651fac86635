/*
 * Holds the server side of one app sub-server. Initialise stores the manager and both storages,
 * then has the manager create the behaviour and starts it with this object as its capabilities; a
 * startup failure is logged and leaves no behaviour. State changes set a flag and raise
 * OnStateChangeFired, and HasStateChangedSinceLastCheck reads and clears that flag. Serialization
 * stores only the flag and the sub-server id, so after deserialization the manager, storages and
 * behaviour must be supplied through Initialise.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using R3.Avalanche.Plugin;
using R3.Avalanche.Plugin.Plugin;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Apps
{
	[Serializable]
	public class AppServer :
		SponsoredMarshalByRefObject,
		IAppServer,
		IAppServerCapabilities,
		IAppCommonCapabilities,
		ISerializable
	{
		private IAppServerBehaviour serverBehaviour;
		private IAppServerManager appServerManager;

		public event AppStateChangeHandler OnStateChangeFired;

		private string appSubServerId;

		/// <summary>
		/// Starts true, so the first check after creation reports a change.
		/// </summary>
		protected bool stateChangedSinceLastCheck = true;

		private Dictionary<string, string> persistentState;

		public AppServer(string appSubServerId)
		{
			this.appSubServerId = appSubServerId;
		}
		private IPluginStorage localStorage;
		private IPluginStorage sharedStorage;

		public void Initialise(IAppServerManager appServerManager, IPluginStorage localStorage, IPluginStorage sharedStorage)
		{
			this.sharedStorage = sharedStorage;
			this.localStorage = localStorage;
			this.appServerManager = appServerManager;
			initialiseAppServerBehaviour();
		}

		/// <summary>
		/// Dropping the behaviour after shutdown makes a second call a no-op.
		/// </summary>
		public void Shutdown()
		{
			if(serverBehaviour != null)
			{
				serverBehaviour.Shutdown();
				serverBehaviour = null;
			}
		}

		private void initialiseAppServerBehaviour()
		{
			// A null behaviour from the manager is accepted and leaves the server without
			// behaviour.
			serverBehaviour = appServerManager.CreateAppServer(appSubServerId);
			if(serverBehaviour != null)
			{
				try
				{
					serverBehaviour.Startup(this);
				}
				catch(Exception ex)
				{
					Devel.CriticalWriteException(ex);
					serverBehaviour = null;
				}
			}
		}

		protected AppServer(SerializationInfo original_info, StreamingContext context)
		{
			// Reads through the versioning deserializer; the storages, manager and behaviour are
			// not restored here.
			ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(AppServer));
			stateChangedSinceLastCheck = info.GetBoolean("AppSubServerBase_stateChangedSinceLastCheck");

			appSubServerId = info.GetString("AppSubServerBase_appSubServerId");

			persistentState = (Dictionary<string, string>)info.GetValue("AppSubServerBase_subServerBehaviourPersistentState",
				typeof(Dictionary<string, string>),
				new Dictionary<string, string>());
		}

		public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
		{
			ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(AppServer));
			info.AddValue("AppSubServerBase_stateChangedSinceLastCheck", stateChangedSinceLastCheck);
			info.AddValue("AppSubServerBase_appSubServerId", appSubServerId);
		}

		#region IAppServerCapabilities implementation

		public IAppServerBehaviour AppServerBehaviour
		{
			get { return serverBehaviour; }
		}

		/// <summary>
		/// Reading clears the flag: after one fireStateChange the first read returns true and the
		/// next returns false until another change is fired.
		/// </summary>
		public bool HasStateChangedSinceLastCheck
		{
			get
			{
				if(stateChangedSinceLastCheck)
				{
					stateChangedSinceLastCheck = false;
					return true;
				}
				return false;
			}
		}

		public DateTime ScenarioTime
		{
			get { return appServerManager.SessionStateLookup.ScenarioTime; }
		}

		public UserInfo GetUserInfo(string login)
		{
			return appServerManager.SessionStateLookup.GetUserInfo(login);
		}

		public IPluginStorage SharedStorage
		{
			get
			{
				return sharedStorage;
			}
		}

		public IPluginStorage LocalStorage
		{
			get
			{
				return localStorage;
			}
		}

		#endregion

		#region IAppCommomCapabilities implementatiton

		public void FireAppStateChanged(AppStateChange change)
		{
			fireStateChange(change);
		}

		public Set<string> PeopleInvolved
		{
			// Builds a new set on each read, so callers can modify it without affecting the
			// session.
			get { return new Set<string>(appServerManager.SessionStateLookup.GetPeopleInvolved().GetPeopleInvolved()); }
		}

		#endregion

		protected void fireStateChange(AppStateChange change)
		{
			stateChangedSinceLastCheck = true;
			if(OnStateChangeFired != null)
			{
				OnStateChangeFired(change);
			}
		}

		public bool EvaluatePluginEffectCondition(string[] all_target_users, string test_user, PluginConditionEffect condition, out bool result)
		{
			// With no behaviour the method returns false and result stays false; otherwise both
			// come from the behaviour's evaluation of the condition.
			result = false;
			if(serverBehaviour == null) return false;

			return serverBehaviour.EvaluateCondition(condition.Condition, ref result);
		}
	}
}

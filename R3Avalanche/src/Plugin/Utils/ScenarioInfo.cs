using System;
using R3.Avalanche.Types;

namespace R3.Avalanche.Plugin.Utils
{
	public static class ScenarioInfo
	{
		/// <summary>
		/// Static, so one source serves the whole AppDomain. Only the setter is public, and while
		/// Source is null every member throws.
		/// </summary>
		public static IScenarioInfoSource Source
		{
			private get;
			set;
		}


		/// <summary>
		/// Gets the scenario time.
		/// </summary>
		/// <exception cref="ArgumentException">Thrown when called from the application server.</exception>
		public static DateTime ScenarioTime
		{
			get
			{
				assertSourceInfoIsUsable();
				return Source.ScenarioTime;
			}
		}

		/// <summary>
		/// Gets the session time.
		/// </summary>
		/// <exception cref="ArgumentException">Thrown when called from the application server.</exception>
		public static TimeSpan SessionTime
		{
			get
			{
				assertSourceInfoIsUsable();
				return Source.SessionTime;
			}
		}

		/// <summary>
		/// Gets information on the current user.
		/// </summary>
		/// <exception cref="ArgumentException">Thrown when called from the application server.</exception>
		public static UserInfo CurrentUser
		{
			get
			{
				assertSourceInfoIsUsable();
				return Source.CurrentUser;
			}
		}

		/// <summary>
		/// Gets a list of community members, by login, who are 'listed' or secified as participants
		/// </summary>
		/// <exception cref="ArgumentException">Thrown when called from the application server.</exception>
		public static Set<string> PeopleInvolved
		{
			get
			{
				assertSourceInfoIsUsable();
				return Source.PeopleInvolved;
			}
		}

		/// <summary>
		/// Resolves informaiton on a particular user.
		/// </summary>
		/// <exception cref="ArgumentException">Thrown when called from the application server.</exception>
		public static UserInfo GetUserInfo(string login)
		{
			assertSourceInfoIsUsable();
			return Source.GetUserInfo(login);
		}

		/// <exception cref="ArgumentException">Thrown when called from the application server.</exception>
		private static void assertSourceInfoIsUsable()
		{
			// A null source is taken to mean the code runs on the application server. Every member
			// calls this first, so callers get ArgumentException instead of
			// NullReferenceException.
			if (Source == null)
				throw new ArgumentException("ScenarioInfo can not be used on application server.");
		}
	}
}

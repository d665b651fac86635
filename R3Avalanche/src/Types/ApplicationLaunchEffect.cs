using System;
using System.Runtime.Serialization;
using System.Text;
using log4net;
using R3.Avalanche.Plugin;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Effect class to request the launch of an application,
	/// </summary>
	[Serializable]
	public class ApplicationLaunchEffect : SimEffectBase, ISimScriptClientEffect
	{
		/// <summary>
		/// Names the application that Execute passes to StartApp.
		/// </summary>
		private string applicationName;

		/// <summary>
		/// Override equals to double compare applicationname if exists.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj)) return true;
			ApplicationLaunchEffect ale = obj as ApplicationLaunchEffect;
			if (ale == null) return false;
			// Both names are compared with Scenario.ImportExportStringCompare rather than ==, and
			// base equality must also hold.
			if (!Scenario.ImportExportStringCompare(applicationName, ale.applicationName))
				return false;
			if (!Scenario.ImportExportStringCompare(menuName, ale.menuName))
				return false;
			return base.Equals(obj);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public ApplicationLaunchEffect()
		{

		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="applicationName">Name of the application to be launched</param>
		public ApplicationLaunchEffect(string applicationName)
		{
			this.applicationName = applicationName;
		}

		/// <summary>
		/// Get the key for display
		/// </summary>
		/// <returns></returns>
		public object GetKeyForDisplay()
		{
			// Returns the type itself, so every launch effect shares one display key.
			return typeof (ApplicationLaunchEffect);
		}

		/// <summary>
		/// Serialization constructor
		/// </summary>
		/// <param name="original_info">Serialization info</param>
		/// <param name="context">Serialization context</param>
		protected ApplicationLaunchEffect(SerializationInfo original_info, StreamingContext context)
			: base(original_info, context)
		{
			ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(ApplicationLaunchEffect));
			// This entry has no default and must be present in the stream.
			applicationName = info.GetString("ApplicationLaunchEffect_applicationName");
			// Defaults to null, so a stream without a menu name still deserializes.
			menuName = info.GetString("ApplicationLaunchEffect_menuName", null);
		}


		/// <summary>
		/// Sets serialization info
		/// </summary>
		/// <param name="original_info">Serialization info</param>
		/// <param name="context">Serialization context</param>
		public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
		{
			base.GetObjectData(original_info, context);
			ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(ApplicationLaunchEffect));
			// These keys must match the ones read in the serialization constructor.
			info.AddValue("ApplicationLaunchEffect_applicationName", applicationName);
			info.AddValue("ApplicationLaunchEffect_menuName", menuName);
		}

		/// <summary>
		/// Gets and sets the name of the application to be launched.
		/// </summary>
		public string ApplicationName
		{
			get { return applicationName; }
			set { applicationName = value; }
		}

		private string menuName;
		public string MenuName
		{
			get { return menuName; }
			set { menuName = value; }
		}

		/// <summary>
		/// Provides the set of parameters required to execute this script. This allows adjusting the
		/// settings of an effect without knowing the specific type that implements the effect.
		/// </summary>
		public override string[] RequiredParameters
		{
			// Reports the type name of the value, "String", not the value itself.
			get { return new[] {typeof(string).Name}; }
		}

		/// <summary>
		/// Called to execute this command in the specified arena on the client machine.
		/// </summary>
		/// <param name="clientArena">The arena that needs to be manipulated.</param>
		/// <param name="failureMessage">Output parameter to retrieve a description of a failure, or null if no failure.</param>
		public void Execute(ISimScriptableClientArena clientArena, ref string failureMessage)
		{
			try
			{
				// Only AppStartException is caught. Other exceptions propagate, and on success
				// failureMessage is left as it was.
				clientArena.StartApp(applicationName, menuName);
			}
			catch (AppStartException e)
			{
				failureMessage = string.Format("{0}: {1}", e.AppName, e.Message);
			}
		}

		/// <summary>
		/// Use ToStringForDisplay to get a string representation for the specified effect that can then be displayed in the UI.
		/// </summary>
		/// <param name="scenarioContext">The context of the scenario that holds this effect.</param>
		/// <returns>A string with the formatted effect data</returns>
		public override string ToStringForDisplay(IScenarioContext scenarioContext)
		{
			string friendlyName = getFriendlyName(applicationName, menuName);
			return string.Format("Launch application \"{0}\"", friendlyName);
		}

		/// <summary>
		/// ("calc", null) gives "calc", and ("calc", "Calculator") gives "Calculator (calc)".
		/// </summary>
		private static string getFriendlyName(string appName, string menuName)
		{
			if (String.IsNullOrEmpty(menuName)) return appName;
			if (appName == menuName) return appName;

			return string.Format("{0} ({1})", menuName, appName);
		}
	}
}

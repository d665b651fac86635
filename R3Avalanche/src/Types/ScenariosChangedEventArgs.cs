/*
 * Event data naming who changed scenarios, the kind of change and the affected keys, all fixed at
 * construction and exposed read-only.
 */
using System;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// This is a class that can be used over our wire remoting interface
    /// </summary>
    [Serializable]
	public class ScenariosChangedEventArgs : EventArgs
	{
		private string changerLogin;
		private ModificationType modificationType;
		private ScenarioKey[] scenarioKeys;

		public string ChangerLogin
		{
			get {return this.changerLogin;}
		}

		public ModificationType ModificationType
		{
			get {return this.modificationType;}
		}

		public ScenarioKey[] ScenarioKeys
		{
			get {return this.scenarioKeys;}
		}

		public ScenariosChangedEventArgs(string changerLogin, ModificationType type, ScenarioKey[] scenarioKeys)
		{
			this.changerLogin = changerLogin;
			this.modificationType = type;
			// The array is kept as passed, so later changes to it by the caller show through
			// ScenarioKeys.
			this.scenarioKeys = scenarioKeys;
		}
	}
}

using System;

namespace R3.Avalanche.Core
{
	/// <summary>
	/// How close the exercise is to its end, as told to app windows.
	/// </summary>
	[Serializable]
	public enum ExerciseEndingProximity
	{
		None,
		VerySoon,
		Ending
	}


	/// <summary>
	/// How significant a trainee's action is.
	/// </summary>
	[Serializable]
	public enum ActionSignificance
	{
		Low,
		Medium,
		CompletlyTrained
	}


	/// <summary>
	/// Where an app window wants to be placed on its monitor.
	/// </summary>
	[Serializable]
	public enum ScreenPositioningStyle
	{
		ScreenCenter,
		Manual
	}

}

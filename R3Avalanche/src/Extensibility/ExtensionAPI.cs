#region Using Derectives

using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows.Forms;
using Microsoft.CSharp;
using R3.Avalanche.Client;
using R3.Avalanche.Common;
using R3.Avalanche.Types;

#endregion

namespace R3.Avalanche.Extensibility
{
	#region Extensibility Interface
	// Implement this interface if your extension offers scenario inject playback
	public interface IScenarioInjectDisplay
	{
		// Called when the avalanche client wants you to display playback of a scenario inject.
		void PlayPluginInject(ScenarioEvent inject, bool isInjectPreviewing, DownloadContentFileToCacheMethod downloadContentFileToCacheMethod, Action<string /*soundContentGuid*/, string /*cazEventId*/, string /*feedbackEventType*/, string /*feedbackResult*/> playSoundMethod, out bool startedPlayingAudio);

		// Called when the avalanche client wants your extension to update its display of an inject preview.
		void UpdatePluginInjectPreview(ScenarioEvent inject, DownloadContentFileToCacheMethod downloadContentFileToCacheMethod);


		// This is a scroll area to be used when the content is expected to exceed the current canvas dimensions. 
		VerticalMarqueeScroller AutoScrollContentPresenter { get; }
	}
	/// <summary>
	/// The cached file name comes back through the out parameter, so an implementation must assign
	/// it on every normal return path.
	/// </summary>
	public delegate void DownloadContentFileToCacheMethod(string contentId, out string cacheFileName);

	// Implement or extend this interface if your extension should get a chance to inspect scenario inject data
	public interface IScenarioInjectSupport
	{
		IScenarioInjectCustomData GetCustomData(ScenarioEvent inject);
		/// <summary>
		/// Takes the same IScenarioInjectCustomData type that GetCustomData returns.
		/// </summary>
		void ValidateCustomData(R3.Avalanche.Common.ScenarioInjectValidationContext injectValidationContext, IScenarioInjectCustomData injectCustomData);
	}

	// Implement this interface if your extension offers scenario inject client editing/behaviour
	public interface IScenarioInjectExtension : Autofac.Core.IModule
	{
		/// <summary>
		/// An Autofac module: the container calls its Configure to register the extension's own
		/// components. InjectKey names the scenario event type it serves.
		/// </summary>
		ScenarioEventType InjectKey { get; }
	}

	// Implement this interface if your extension offers scenario inject client editing/behaviour
	public interface IScenarioInjectClientExtension : Autofac.Core.IModule
	{
		/// <summary>
		/// Same shape as IScenarioInjectExtension, an Autofac module keyed by InjectKey, but on the
		/// client side.
		/// </summary>
		ScenarioEventType InjectKey { get; }
	}

	// Implement this interface if your extension wants to work with scenario playback.
	public interface IScenarioPlaybackExtension
	{
		ScenarioDetails PreprocessScenario(ScenarioDetails scenarioDetails); // this is allowed to return null to indicate that it has no work to perform
	
		List<Tuple<string, string>> GetIntroductoryTopics(ScenarioDetails scenarioDetails, bool reportingMode); // this is allowed to return null to indicate that it has no work to perform

		// This extension points exposes whether the extensions is able to entirely replace the behaviour described by a scenarios AIM, "Objective" and Scope tabs.
		// If it returns true the Sim will examine the scenario to check if the extension identified at least one extension point for each of these scenario tabs
		// and if so, it will hide the tabs allowing the InstructorScenarioContainer to instead show the contributions from the extended interface instead.
		bool ReplacesAimObjectiveAndScope { get; }
	}
	#endregion
}

/*
 * Describes one exercise framework as fixed metadata: id, display name, category, the two
 * functional scenario types it supports, sort priority, feature text, and the designer and
 * assessment palette names it needs. Nothing is stored; each collection property builds a fresh
 * instance on every read. Terms are returned untouched and no preset capability list is produced.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Autofac;
using R3.Avalanche.Client.Modules.ObjectivesV1;
using R3.Avalanche.Types;

namespace R3.Avalanche.Framework
{
    public class ExerciseFramework_FX_Legacy : Autofac.Module, IExerciseFramework
    {
        /// <summary>
        /// Constant id that other code can use through the type without an instance; FrameworkId
        /// returns this same value.
        /// </summary>
        public const string FRAMEWORK_ID = "FX_Legacy";
        public string FrameworkId => FRAMEWORK_ID;
        public string FrameworkName => "Avalanche ST Standard";
        public string FrameworkCategory => "_Default";
        /// <summary>
        /// Returns null, so no framework id is given as this one's replacement.
        /// </summary>
        public string SupercededByFrameworkId => null;
        /// <summary>
        /// Only the real-time and guided functional scenario types are listed; a new array is
        /// allocated on each read.
        /// </summary>
        public IEnumerable<ScenarioType> SupportedScenarioTypes => new[] {ScenarioType.RealTimeFunctionalExercise, ScenarioType.GuidedFunctionalExercise};
        public double SortPriority => 200;

        /// <summary>
        /// Four descriptive lines about adding neutral, positive and negative comments and ideas to
        /// results; returned as a new array every time.
        /// </summary>
        public IEnumerable<string> FeatureDescriptions => new[]
                                                      {
                                                          "Assessment: Add neutral comments to exercise results",
                                                          "Assessment: Add positive comments to exercise results",
                                                          "Assessment: Add negative comments to exercise results",
                                                          "Assessment: Add ideas to exercise results"
                                                      };

        /// <summary>
        /// Twelve event types as their enum member names via ToString, for example
        /// ScenarioEventType.Email gives "Email"; the list is built anew on each read, so changes a
        /// caller makes stay local to that caller.
        /// </summary>
        public List<string> RequiredDesignerPaletteItems => new List<string>
                                                            {
                                                                ScenarioEventType.Timewarp.ToString(),
                                                                ScenarioEventType.Information.ToString(),
                                                                ScenarioEventType.Image.ToString(),
                                                                ScenarioEventType.PlayVideo.ToString(),
                                                                ScenarioEventType.PlayAudio.ToString(),
                                                                ScenarioEventType.PhoneCall.ToString(),
                                                                ScenarioEventType.Email.ToString(),
                                                                ScenarioEventType.RadioInject.ToString(),
                                                                ScenarioEventType.TextMessage.ToString(),
                                                                ScenarioEventType.Question.ToString(),
                                                                ScenarioEventType.Control.ToString(),
                                                                ScenarioEventType.BranchPoint.ToString(),
                                                            };

        /// <summary>
        /// String keys, not enum values, naming seven assessment palette entries; rebuilt on every
        /// read like the list above.
        /// </summary>
        public List<string> RequiredAssessmentPaletteItems => new List<string>
                                                              {
                                                                  "standard_ideas",
                                                                  "standard_negativecomment",
                                                                  "standard_positivecomment",
                                                                  "standard_neutralcomment",
                                                                  "standard_observation",
                                                                  "standard_label",
                                                                  "standard_points"
                                                              };

        /// <summary>
        /// No presets are provided: the method returns null without calling the action.
        /// </summary>
        public List<PresetTextGroupViewModel> CreatePresetCapabilitiesList(Action<string> addCapabilityPresetAction)
        {
            return null;
        }

        /// <summary>
        /// Returns the term unchanged, whatever it is, including null.
        /// </summary>
        public string GetTerminologySubstitution(string term)
        {
            return term;
        }
    }
}

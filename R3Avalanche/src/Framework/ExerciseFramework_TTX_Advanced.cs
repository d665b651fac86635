/*
 * Describes the tabletop exercise framework as fixed metadata: id, display name, category, the
 * single supported scenario type, sort priority, feature text and the designer and assessment
 * palette names it needs. No state is held and collections are rebuilt on each read. The only
 * behaviour is a case-sensitive rewrite of four capability terms into their capability/KPI forms;
 * every other term is returned as given.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Autofac;
using R3.Avalanche.Client.Modules.ObjectivesV1;
using R3.Avalanche.Types;

namespace R3.Avalanche.Framework
{
    public class ExerciseFramework_TTX_Advanced : Autofac.Module, IExerciseFramework
    {
        /// <summary>
        /// Constant id, readable through the type without an instance; FrameworkId returns it.
        /// </summary>
        public const string FRAMEWORK_ID = "Advanced";
        public string FrameworkId => FRAMEWORK_ID;
        public string FrameworkName => "Avalanche TTX Advanced";
        public string FrameworkCategory => "_Default";
        /// <summary>
        /// Returns null, so no replacing framework id is named.
        /// </summary>
        public string SupercededByFrameworkId => null;
        /// <summary>
        /// Only the tabletop scenario type is listed, unlike the functional-exercise frameworks
        /// that list real-time and guided types.
        /// </summary>
        public IEnumerable<ScenarioType> SupportedScenarioTypes => new[] { ScenarioType.TabletopExercise };
        public double SortPriority => 200;

        /// <summary>
        /// Nine human-readable lines covering scenario design, assessment and reports; each read
        /// returns a new array.
        /// </summary>
        public IEnumerable<string> FeatureDescriptions => new[]
                                                      {
                                                          "Scenario Design: Define capabilities/KPIs to be evaluated for each objective",
                                                          "Scenario Design: Social media inject",
                                                          "Assessment: Add comments to exercise results",
                                                          "Assessment: Add strengths to exercise results",
                                                          "Assessment: Add areas for improvement to exercise results",
                                                          "Assessment: Add lessons learned to exercise results",
                                                          "Assessment: Set the level of success for each capability/KPI being evaluated",
                                                          "Report: After-Action Report and Improvement Plan",
                                                          "Report: Detailed Exercise Results and Evaluation Outcomes"
                                                      };

        /// <summary>
        /// Enum member names as strings, for example ScenarioEventType.Whiteboard gives
        /// "Whiteboard"; the last three entries (social media, discussion, whiteboard) take the
        /// place of the question, control and branch point entries listed by the functional
        /// frameworks.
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
                                                                ScenarioEventType.SocialMedia.ToString(),
                                                                ScenarioEventType.Discussion.ToString(),
                                                                ScenarioEventType.Whiteboard.ToString()
                                                            };

        /// <summary>
        /// Five keys: two standard_ entries plus objectivesv1_strength, objectivesv1_improvement
        /// and objectivesv1_lesson; a new list is built on every read.
        /// </summary>
        public List<string> RequiredAssessmentPaletteItems => new List<string>
                                                              {
                                                                  "standard_neutralcomment",
                                                                  "standard_observation",
                                                                  "objectivesv1_strength",
                                                                  "objectivesv1_improvement",
                                                                  "objectivesv1_lesson"
                                                              };

        /// <summary>
        /// No preset list is produced: returns null without calling the action.
        /// </summary>
        public List<PresetTextGroupViewModel> CreatePresetCapabilitiesList(Action<string> addCapabilityPresetAction)
        {
            return null;
        }

        /// <summary>
        /// Matching is exact and case-sensitive: "capability" becomes "capability/KPI" and
        /// "Capabilities" becomes "Capabilities/KPIs", while "CAPABILITY" or any other string falls
        /// through; a null term matches no case and is returned as null.
        /// </summary>
        public string GetTerminologySubstitution(string term)
        {
            switch (term)
            {
                case "capability": return "capability/KPI";
                case "Capability": return "Capability/KPI";
                case "capabilities": return "capabilities/KPIs";
                case "Capabilities": return "Capabilities/KPIs";
            }

            return term;
        }
    }
}

/*
 * Describes a tabletop exercise framework as fixed metadata: id, display name, category, supported
 * scenario type, sort priority, feature text and the designer and assessment palette names it
 * requires. No state is held, and each collection property returns a newly built instance. Four
 * capability words are rewritten to capability/KPI forms by exact match; everything else passes
 * through as given.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Autofac;
using R3.Avalanche.Client.Modules.ObjectivesV1;
using R3.Avalanche.Types;

namespace R3.Avalanche.Framework
{
    public class ExerciseFramework_TTX_UK2011 : Autofac.Module, IExerciseFramework
    {
        /// <summary>
        /// The id is a literal in the getter; no public constant exposes it.
        /// </summary>
        public string FrameworkId => "UK2011";
        public string FrameworkName => "Emergency Planning Exercises (UK)";
        /// <summary>
        /// Category "International Standards", shared with the Australian and CDEM frameworks.
        /// </summary>
        public string FrameworkCategory => "International Standards";
        /// <summary>
        /// Returns null, so no replacing framework id is named.
        /// </summary>
        public string SupercededByFrameworkId => null;
        public IEnumerable<ScenarioType> SupportedScenarioTypes => new[] { ScenarioType.TabletopExercise };
        /// <summary>
        /// Sort priority 100, the same value as the CDEM framework.
        /// </summary>
        public double SortPriority => 100;

        /// <summary>
        /// Nine human-readable feature lines, identical to the Advanced and Australian lists; a new
        /// array per read.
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
        /// Twelve event type names via ToString, for example ScenarioEventType.RadioInject gives
        /// "RadioInject"; includes social media, discussion and whiteboard.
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
        /// Two standard_ keys plus objectivesv1_strength, objectivesv1_improvement and
        /// objectivesv1_lesson; rebuilt on every read.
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
        /// Returns null and does not call the supplied action.
        /// </summary>
        public List<PresetTextGroupViewModel> CreatePresetCapabilitiesList(Action<string> addCapabilityPresetAction)
        {
            return null;
        }

        /// <summary>
        /// Case-sensitive: "Capability" gives "Capability/KPI" and "capabilities" gives
        /// "capabilities/KPIs"; a term such as "CAPABILITY", any other word, or null is returned
        /// unchanged.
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

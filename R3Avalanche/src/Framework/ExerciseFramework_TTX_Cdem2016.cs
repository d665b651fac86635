/*
 * Describes a tabletop exercise framework as fixed metadata: id, name, category, supported
 * scenario type, sort priority, feature text and required palette names. All members return
 * constants or freshly built collections, so there is no shared state. Terminology handling
 * replaces the capability words with KPI outright instead of appending it, so reports and screens
 * using this framework read "KPI" where others read "capability/KPI".
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Autofac;
using R3.Avalanche.Client.Modules.ObjectivesV1;
using R3.Avalanche.Types;

namespace R3.Avalanche.Framework
{
    public class ExerciseFramework_TTX_Cdem2016 : Autofac.Module, IExerciseFramework
    {
        /// <summary>
        /// Literal id in the getter, with no public constant declared for it.
        /// </summary>
        public string FrameworkId => "CDEM";
        public string FrameworkName => "CDEM Exercise Programme (NZ)";
        /// <summary>
        /// Shares the "International Standards" category with the Australian and UK frameworks.
        /// </summary>
        public string FrameworkCategory => "International Standards";
        /// <summary>
        /// Returns null, so no replacing framework id is named.
        /// </summary>
        public string SupercededByFrameworkId => null;
        public IEnumerable<ScenarioType> SupportedScenarioTypes => new[] { ScenarioType.TabletopExercise };
        /// <summary>
        /// Sort priority is 100 here, the same as UK2011 and different from the 200 used by the
        /// other frameworks shown.
        /// </summary>
        public double SortPriority => 100;

        /// <summary>
        /// Ten feature lines; the wording uses KPI alone, matching the substitution below, and adds
        /// a line about a preset KPI list.
        /// </summary>
        public IEnumerable<string> FeatureDescriptions => new[]
                                                      {
                                                          "Scenario Design: Define KPIs to be evaluated for each objective",
                                                          "Scenario Design: Access to CDEM preset KPIs list",
                                                          "Scenario Design: Social media inject",
                                                          "Assessment: Add comments to exercise results",
                                                          "Assessment: Add strengths to exercise results",
                                                          "Assessment: Add areas for improvement to exercise results",
                                                          "Assessment: Add lessons learned to exercise results",
                                                          "Assessment: Set the level of success for each KPI being evaluated",
                                                          "Report: After-Action Report and Improvement Plan",
                                                          "Report: Detailed Exercise Results and Evaluation Outcomes"
                                                      };

        /// <summary>
        /// Twelve event type names via ToString, for example ScenarioEventType.Discussion gives
        /// "Discussion"; a new list is created on every read.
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
        /// Same five assessment keys as the other tabletop frameworks: two standard_ entries and
        /// three objectivesv1_ entries.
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
        /// Returns null without invoking the supplied action.
        /// </summary>
        public List<PresetTextGroupViewModel> CreatePresetCapabilitiesList(Action<string> addCapabilityPresetAction)
        {
            return null;
        }

        /// <summary>
        /// Stacked case labels share one return, so "capability" and "Capability" both give "KPI"
        /// and both plural forms give "KPIs", losing the lower-case start; any other term,
        /// including null, comes back unchanged.
        /// </summary>
        public string GetTerminologySubstitution(string term)
        {
            switch (term)
            {
                case "capability":
                case "Capability": return "KPI";

                case "capabilities":
                case "Capabilities": return "KPIs";
            }

            return term;
        }
    }
}

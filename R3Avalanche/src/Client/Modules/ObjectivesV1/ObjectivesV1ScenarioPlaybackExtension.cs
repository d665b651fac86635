/*
 * Adapts scenario playback to objectives stored in the scenario's ObjectivesV1ScenarioData custom
 * data. PreprocessScenario hands the scenario to a helper that gives each objective no capability
 * points at a default capability, then writes the updated data back into the same ScenarioDetails.
 * GetIntroductoryTopics reads that custom data and the player settings to build the title/text
 * pairs for aim, objectives and scope. Setting reportingMode includes all three whatever the
 * settings say.
 */
using R3.Avalanche.Client.Framework;
using R3.Avalanche.Extensibility.Controllers;
using R3.Avalanche.Modules;
using R3.Avalanche.Types;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace R3.Avalanche.Client.Modules.ObjectivesV1
{
    public class ObjectivesV1ScenarioPlaybackExtension : ScenarioPlaybackExtensionBase
    {
        public ObjectivesV1ScenarioPlaybackExtension()
        {
        }

        public override ScenarioDetails PreprocessScenario(ScenarioDetails scenarioDetails)
        {
            return addCapabilitiesForObjectivesWithNoCapabilities(scenarioDetails);
        }

        /// <summary>
        /// Find all one or more of the scenario's objectives which do not have any capabilities tied to them, 
        /// then create default capabilities for each.
        /// This method edits the provided scenario in place.
        /// </summary>
        private ScenarioDetails addCapabilitiesForObjectivesWithNoCapabilities(ScenarioDetails scenarioDetails)
        {
            var cstmData = scenarioDetails.CustomData.GetCustomData<ObjectivesV1ScenarioData>();

            // Without objectives data there is nothing to add, so the scenario is returned
            // unchanged.
            if (cstmData == null) { return scenarioDetails; }

            List<ScenarioObjectiveV1> objecs = cstmData.Objectives.ToList();
            var caps = cstmData.Capabilities.ToList();

            // Where is lazy, so each objective is checked against caps when the loop reaches it.
            // Capabilities added earlier in the loop therefore count, and two objectives sharing a
            // Guid get only one default capability.
            var objectivesWithoutCapabilities = objecs.Where(o => caps.All(c => c.ObjectiveId != o.Guid));

            foreach (var item in objectivesWithoutCapabilities)
            {
                var newCapability = new ScenarioCapabilityV1()
                {
                    ObjectiveId = item.Guid,
                    Description = string.Format("Meet objective: {0}", item.Description),
                    Tag = "objectivedefault"
                };

                caps.Add(newCapability);
            }

            // Finally, reset the custom data to contain all the updated capabilities again.
            cstmData.Capabilities = caps;
            // Stores the modified data object back into the scenario's custom data.
            scenarioDetails.CustomData.SetCustomData(cstmData);

            return scenarioDetails;
        }

        #region ScenarioPlaybackExtensionBase

        public override bool ReplacesAimObjectiveAndScope
        {
            get { return true; }
        }

        public override List<Tuple<string, string>> GetIntroductoryTopics(ScenarioDetails scenarioDetails, bool reportingMode)
        {
            var cstmData = scenarioDetails.CustomData.GetCustomData<ObjectivesV1ScenarioData>();

            var toReturn = new List<Tuple<string, string>>();

            // Get Aim/Objective/Scope from the scenarioDetails.

            if (scenarioDetails.PlayerSettings.TabletopIncludeAimInjects || reportingMode)
            {
                toReturn.Add(new Tuple<string, string>("Exercise Aim", scenarioDetails.ExerciseAim));
            }

            if (scenarioDetails.PlayerSettings.TabletopIncludeObjectivesInjects || reportingMode)
            {
                // Get new Objectives from Custom Data.

                if (cstmData == null)
                {
                    // Without custom data, the plain objectives text of the scenario is shown
                    // instead. If custom data exists but Objectives is null, no objectives topic
                    // is added at all.
                    toReturn.Add(new Tuple<string, string>("Exercise Objectives", scenarioDetails.ExerciseObjectives));
                }
                else if (cstmData.Objectives != null)
                {
                    StringBuilder objectivesToShow = new StringBuilder();

                    foreach (var obj in cstmData.Objectives)
                    {
                        objectivesToShow.AppendLine("• " + obj.Description);
                        // Each objective is a bullet line followed by a blank line.
                        objectivesToShow.AppendLine();
                    }

                    // Trim removes only the trailing line breaks at the ends, so objectives A and
                    // B give "• A", a blank line, then "• B".
                    toReturn.Add(new Tuple<string, string>("Exercise Objectives", objectivesToShow.ToString().Trim(new char[] { '\r', '\n' })));
                }
            }   

            if (scenarioDetails.PlayerSettings.TabletopIncludeScopeInjects || reportingMode)
            {
                // As with aim and objectives, reportingMode forces this topic in, and the order is
                // always aim, objectives, scope.
                toReturn.Add(new Tuple<string, string>("Exercise Scope", scenarioDetails.ExerciseScope));
            }

            return toReturn;
        }

        #endregion
    }
}

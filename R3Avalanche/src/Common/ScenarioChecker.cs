/*
 * Validates a scenario's details, storyboards and inject content, collecting each problem it finds
 * as a RulesViolation in a ScenarioValidationResult for the caller to inspect. Check runs the
 * detail, structure, assessment and scenario-type passes in that order and joins their results.
 * Each pass fans out to per-item checks. Many of these are public, so an editor can re-check one
 * item, or an edited copy of it, against the current scenario through the Check...Change
 * overloads. Inject checks either go through a plugin resolved from the Autofac scope by event
 * type or fall back to built-in per-type rules, and some of them block on content downloads
 * through the client system. Timewarp checks share one mutable TimewarpEventCheckerInfo across all
 * storyboards, so injects must be visited in time order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using R3.Avalanche.Client;
using R3.Avalanche.Conversation;
using R3.Avalanche.Extensibility;
using R3.Avalanche.Types.ScriptEffectListDumpVariation;
using System.IO;
using R3.Avalanche.Types;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Plugin;
using Castle.Core.Internal;

namespace R3.Avalanche.Common
{
    /// <summary>
    /// This class gives a list of potential problems with a scenario
    /// </summary>
    public class ScenarioChecker
    {
        /// <summary>
        /// Used only to resolve an optional IScenarioInjectSupport plugin, keyed by the inject's
        /// event type name, in checkInjectContent.
        /// </summary>
        private readonly ILifetimeScope _lifetimeScope;
        /// <summary>
        /// Supplies the server capabilities used for the maximum group size check, and the download
        /// manager used to confirm that inject media can be fetched.
        /// </summary>
        private readonly IClientSystem _clientSystem;

        /// <summary>
        /// Smallest forward jump a timewarp may make: absolute or relative-forward targets that
        /// land less than 10 seconds after the current scenario time are reported as errors.
        /// </summary>
        private readonly TimeSpan MINIMUM_TIMEWARP_SECOND = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Backing cache for the serverCapabilities property; it stays null until that property is
        /// first read.
        /// </summary>
        private ServerCapabilities _serverCapabilities;

        /// <summary>
        /// Does no work beyond storing the dependencies; server capabilities are fetched lazily on
        /// first use.
        /// </summary>
        public ScenarioChecker(ILifetimeScope lifetimeScope, IClientSystem clientSystem)
        {
            _lifetimeScope = lifetimeScope;
            _clientSystem = clientSystem;
        }

        /// <summary>
        /// Fetches capabilities from the client system on first read and reuses them for the
        /// lifetime of this checker, so repeated checks do not query again. A null reply is not
        /// cached, so the next read fetches again.
        /// </summary>
        private ServerCapabilities serverCapabilities
        {
            get
            {
                if (_serverCapabilities == null)
                {
                    _serverCapabilities = _clientSystem.GetServerCapabilities();
                }
               
                return _serverCapabilities;
            }
        }

        /// <summary>
        /// Runs the detail, structure, assessment and type-specific passes and appends their
        /// results in that order, so detail problems are listed before storyboard problems.
        /// </summary>
        public ScenarioValidationResult Check(IScenarioContext scenario)
        {
            ScenarioValidationResult result = new ScenarioValidationResult();
            result.AddRange(CheckDetails(scenario.Details, scenario));
            result.AddRange(CheckStructure(scenario.Structure, scenario));
            result.AddRange(CheckAssessment(scenario.Assessment, scenario));
            result.AddRange(CheckScenarioTypeSpecificRules(scenario.Details, scenario.Structure));

            return result;
        }

        #region Details
        /// <summary>
        /// Returns an empty result when details is null. Otherwise it checks the name, each feature
        /// list and each start-up script effect. Those effects are passed a null inject, so their
        /// messages describe start-up actions rather than inject side effects.
        /// </summary>
        public ScenarioValidationResult CheckDetails(ScenarioDetails details, IScenarioContext scenarioContext)
        {
            ScenarioValidationResult result = new ScenarioValidationResult();

            if (details != null)
            {
                checkScenarioName(details.Name, scenarioContext, result);
                result.AddRange(CheckLocations(details.Features.LocationsInvolved, scenarioContext));
                // Passes the cached capabilities so the role count can be compared with the
                // licensed maximum group size.
                result.AddRange(CheckRoles(serverCapabilities, details.Features.RolesInvolved, scenarioContext));
                result.AddRange(CheckRolesAndGroupMode(details, scenarioContext));
                result.AddRange(CheckRobots(details.Features.RobotsInvolved, scenarioContext));
                result.AddRange(CheckVariables(details.Features.VariablesInvolved, scenarioContext));
                result.AddRange(CheckRadioChannels(details.Features.RadioChannelsInvolved, scenarioContext));
                result.AddRange(CheckProcedureDocuments(details.Features.ProcedureDocumentsAvailable, scenarioContext));
                result.AddRange(CheckWhiteboardImages(details.Features.WhiteboardImagesInvolved, scenarioContext));
                // Casting through object lets the declared type of Script differ from
                // SimulationScript; a non-null Script of another runtime type throws
                // InvalidCastException here.
                var script = (SimulationScript)(object)details.Script;
                if (script != null)
                {
                    foreach (var effect in script)
                    {
                        result.AddRange(CheckScriptEffect(null, effect, scenarioContext));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Compares the GroupMode flag with the number of roles. Example: 1 role with group mode on
        /// gives the first violation, 3 roles with group mode off give the second, and 0 roles or a
        /// matching combination give none.
        /// </summary>
        private ScenarioValidationResult CheckRolesAndGroupMode(ScenarioDetails scenarioDetails, IScenarioContext context)
        {
            ScenarioValidationResult retVal = new ScenarioValidationResult();

            int roleCount = scenarioDetails.Features.RolesInvolved.Count;
            bool groupModeOn = scenarioDetails.GroupMode;

            //0 role is allowed as warning dialog is shown in the lightbox
            //this case is when player is trying to save a new scenario without added any role
            if (roleCount == 1 && groupModeOn)
	        {
                //An error condition
                retVal.Add(new RulesViolation(true, context.Key, "Scenario mode not compatible with number of sites.",
                    "Scenario is set to \"Group Mode\" but only 1 role has been created. This will be automatically fixed for you when you SAVE and leave the scenario designer screen."));
            }
            else if (roleCount > 1 && !groupModeOn)
	        {
                retVal.Add(new RulesViolation(true, context.Key, "Scenario mode conflict.",
                    "Scenario is set to \"Solo Mode\" but more than 1 role has been created. This will be automatically fixed for you when you SAVE and leave the scenario designer screen."));
            }

            return retVal;
        }

        /// <summary>
        /// Only the exact empty string is flagged; a null or whitespace-only name passes this
        /// check.
        /// </summary>
        private void checkScenarioName(string name, IScenarioContext scenarioContext, ScenarioValidationResult violations)
        {
            if (name == "")
            {
                violations.Add(new RulesViolation(true, scenarioContext.Key, "Scenario name is empty.",
                    "This will look strange on the scenario selection screen."));
            }
        }
        #endregion

        #region Locations
        /// <summary>
        /// A null or empty list yields one violation and no per-location checks. Otherwise one name
        /// set is shared by every CheckLocation call, so the first location seen with a name is
        /// accepted and each later one with the same name is reported.
        /// </summary>
        public ScenarioValidationResult CheckLocations(ILocationList locations, IScenarioContext scenarioContext)
        {
            var violations = new ScenarioValidationResult();

            if (locations == null || locations.Count == 0)
            {
                violations.Add(new RulesViolation(true, scenarioContext.Key, "Scenario contains no locations.", "A scenario needs locations for the action to take place."));
            }
            else
            {
                var usedLocationNames = new Set<string>();
                foreach (var location in locations)
                {
                    violations.AddRange(CheckLocation(location, scenarioContext, usedLocationNames));
                }
            }

            return violations;
        }

        /// <summary>
        /// Checks a location on its own terms; whether it counts as a duplicate depends only on the
        /// names already recorded in usedLocationNames by earlier calls.
        /// </summary>
        public ScenarioValidationResult CheckLocation(LocationSummary location, IScenarioContext scenarioContext, Set<string> usedLocationNames)
        {
            return checkLocation(location, location, scenarioContext, usedLocationNames);
        }

        /// <summary>
        /// Names are compared in lower case, so "Lobby" and "lobby" clash. An unnamed location is
        /// an error and adds nothing to the set.
        /// </summary>
        private ScenarioValidationResult checkLocation(LocationSummary original_location, LocationSummary new_location, IScenarioContext scenarioContext, Set<string> usedLocationNames)
        {
            var violations = new ScenarioValidationResult();
            if (string.IsNullOrEmpty(new_location.Name))
            {
                violations.AddError(new_location.Key, "All locations must have a name.");
            }
            else if (usedLocationNames.Contains(new_location.Name.ToLower()))
            {
                // Tabletop exercises call locations "Presentation Sites" in the message; every
                // other scenario type uses "Locations".
                var locationsText = scenarioContext.Details.ScenarioType == ScenarioType.TabletopExercise ? "Presentation Sites" : "Locations";
                violations.AddError(new_location.Key, string.Format("Multiple {0} have the name '{1}'. {0} must each have a unique name.", locationsText, new_location.Name));
            }
            else
            {
                // Records the lowered name so that later calls sharing this set report any repeat
                // of it.
                usedLocationNames.Include(new_location.Name.ToLower());
            }
            return violations;
        }
        #endregion

        #region Roles
        /// <summary>
        /// Checks that roles exist, that their count fits the licensed maximum group size, that a
        /// tabletop exercise has a facilitator site, and then checks each role. Example: with
        /// MaxGroupSize 8, nine roles give the size violation. Both list-wide violations use a role
        /// key built from Guid.Empty rather than any real role.
        /// </summary>
        public ScenarioValidationResult CheckRoles(ServerCapabilities serverCapabilities, IRoleList roles, IScenarioContext scenarioContext)
        {
            var violations = new ScenarioValidationResult();

            if (roles == null || roles.Count == 0)
            {
                violations.Add(new RulesViolation(true, ScenarioElementKey.CreateRoleKey(scenarioContext.Key, Guid.Empty), "Scenario contains no roles.", "A scenario is of no use unless participants can be assigned to roles."));
            }

            if (roles.Count > serverCapabilities.MaxGroupSize)
            {
                violations.Add(new RulesViolation(true, ScenarioElementKey.CreateRoleKey(scenarioContext.Key, Guid.Empty), "Maximum group size exceeded.",
                    string.Format("Your Avalanche license supports a maximum of {0} participants per scenario. The number of roles in this scenario exceeds this amount. Please contact Obnotix for more information.", serverCapabilities.MaxGroupSize)));
            }


            // Only RoleType.PresentationSite counts as a facilitator site; a list that has only
            // PresentationSiteWithoutFacilitator sites still gets this violation.
            if (scenarioContext.Details.ScenarioType.IsTabletopExercise())
            {
                if (roles.All(r => r.RoleType != RoleType.PresentationSite))
                {
                    violations.Add(new RulesViolation(true, scenarioContext.Key, "No facilitator presentation site in scenario.", "Tabletop scenarios require at least one presentation site to be configured as having a facilitator so that the scenario can be controlled."));
                }
            }

            foreach (var role in roles)
            {
                violations.AddRange(CheckRole(role, scenarioContext));
            }

            return violations;
        }

        /// <summary>
        /// Checks a role as it stands. Passing it as both original and new makes the
        /// duplicate-title loop skip the role itself.
        /// </summary>
        public ScenarioValidationResult CheckRole(RoleSummary role, IScenarioContext scenarioContext)
        {
            return checkRole(role, role, scenarioContext);
        }

        /// <summary>
        /// Validates an edited copy before it replaces original_role: the original entry is skipped
        /// in the duplicate search, and the new title is compared with every other role.
        /// </summary>
        public ScenarioValidationResult CheckRoleChange(RoleSummary original_role, RoleSummary new_role, IScenarioContext scenarioContext)
        {
            return checkRole(original_role, new_role, scenarioContext);
        }

        /// <summary>
        /// Title comparison is exact and case-sensitive, unlike the location check, and each other
        /// role with the same title adds its own error. Only functional roles need a starting
        /// location, and it must still exist in the scenario's location list. A presentation site
        /// without a facilitator must not be the parent of any role.
        /// </summary>
        private ScenarioValidationResult checkRole(RoleSummary original_role, RoleSummary new_role, IScenarioContext scenarioContext)
        {
            var violations = new ScenarioValidationResult();
            bool isTabletopScenario = scenarioContext.Details.ScenarioType.IsTabletopExercise();
            var involvedFeatures = scenarioContext.Details.Features;

            if (string.IsNullOrEmpty(new_role.Title))
            {
                violations.AddError(new_role.Key, isTabletopScenario ? "All presentation sites must have a name." : "All roles must have a title.");
            }
            else
            {
                foreach (RoleSummary role in involvedFeatures.RolesInvolved)
                {
                    // Skips the entry being validated; on a plain CheckRole call original_role and
                    // new_role are the same object.
                    if (role != original_role && role.Title == new_role.Title)
                    {
                        violations.AddError(new_role.Key, isTabletopScenario ? string.Format("A presentation site with the name '{0}' already exists.", new_role.Title) : string.Format("A role with the title '{0}' already exists.", new_role.Title));
                    }
                }
            }

            if (new_role.RoleType == RoleType.FunctionalRole)
            {
                if (new_role.DefaultLocationGuid == Guid.Empty)
                {
                    violations.AddError(new_role.Key, string.Format("The role named '{0}' does not provide a starting location.", new_role.Title));
                }
                else if (involvedFeatures.LocationsInvolved.GetLocationByGuid(new_role.DefaultLocationGuid) == null)
                {
                    // The message falls back to an empty name when no cached name for the missing
                    // location is held.
                    violations.AddError(new_role.Key, string.Format("Starting location '{0}' doesn't exist anymore.", new_role.CachedDefaultLocationName ?? ""));
                }
            }

            // Any role whose ParentRoleId equals this site's Guid counts as a participant seat of
            // the site.
            if (new_role.RoleType == RoleType.PresentationSiteWithoutFacilitator && involvedFeatures.RolesInvolved.Any(r => r.ParentRoleId == new_role.Guid))
            {
                violations.Add(new RulesViolation(true, new_role.Key, string.Format("Presentation site '{0}' cannot have participant seats without a facilitator.", new_role.Title),
                    "Only presentation sites with a facilitator can have participant seats. Please remove the participant seats from this site."));
            }

            return violations;
        }
        #endregion

        #region Robots
        /// <summary>
        /// Each robot is checked as it stands against the robot list held by the scenario context,
        /// not against robotList.
        /// </summary>
        public ScenarioValidationResult CheckRobots(IRobotList robotList, IScenarioContext scenarioContext)
        {
            var violations = new ScenarioValidationResult();

            foreach (var contact in robotList)
            {
                violations.AddRange(CheckRobot(contact, scenarioContext));
            }

            return violations;
        }

        public ScenarioValidationResult CheckRobot(RobotSummary robot, IScenarioContext scenarioContext)
        {
            return checkRobot(robot, robot, scenarioContext);
        }

        public ScenarioValidationResult CheckRobotChange(RobotSummary original_robot, RobotSummary new_robot, IScenarioContext scenarioContext)
        {
            return checkRobot(original_robot, new_robot, scenarioContext);
        }

        /// <summary>
        /// An id is required. It is compared exactly with every other robot in the scenario, and
        /// each match adds its own error. Example: three robots all called "alpha" each report two
        /// errors when checked, six in total.
        /// </summary>
        private ScenarioValidationResult checkRobot(RobotSummary original_robot, RobotSummary new_robot, IScenarioContext scenarioContext)
        {
            var violations = new ScenarioValidationResult();
            if (string.IsNullOrEmpty(new_robot.RobotId))
            {
                violations.AddError(new_robot.Key, "All robots must have an id.");
            }
            else
            {
                foreach (RobotSummary robot in scenarioContext.Details.Features.RobotsInvolved)
                {
                    if (robot == original_robot)
                        continue;

                    if (robot.RobotId == new_robot.RobotId)
                    {
                        violations.AddError(new_robot.Key, string.Format("A robot with the nickname '{0}' already exists.", new_robot.RobotId));
                    }
                }
            }
            return violations;
        }
        #endregion

        #region Sim vars
        /// <summary>
        /// Each variable is checked against the variable list held by the scenario context.
        /// </summary>
        public ScenarioValidationResult CheckVariables(ISimVarList simVarList, IScenarioContext scenarioContext)
        {
            var violations = new ScenarioValidationResult();

            foreach (var simVar in simVarList)
            {
                violations.AddRange(CheckVariable(simVar, scenarioContext));
            }

            return violations;
        }

        public ScenarioValidationResult CheckVariable(SimVarSummary variable, IScenarioContext scenarioContext)
        {
            return checkVariable(variable, variable, scenarioContext);
        }

        public ScenarioValidationResult CheckVariableChange(SimVarSummary originalVariable, SimVarSummary newVariable, IScenarioContext scenarioContext)
        {
            return checkVariable(originalVariable, newVariable, scenarioContext);
        }

        /// <summary>
        /// An empty name stops the check. Otherwise names are compared case-sensitively with every
        /// other variable, and each clash adds an error.
        /// </summary>
        private ScenarioValidationResult checkVariable(SimVarSummary originalVariable, SimVarSummary newVariable, IScenarioContext scenarioContext)
        {
            var violations = new ScenarioValidationResult();

            if (string.IsNullOrEmpty(newVariable.Name))
            {
                violations.AddError(newVariable.Key, "All variables must have a name.");
            }
            else
            {
                foreach (SimVarSummary simVar in scenarioContext.Details.Features.VariablesInvolved)
                {
                    if (simVar != originalVariable &&
                        simVar.Name == newVariable.Name)
                    {
                        violations.AddError(newVariable.Key, string.Format("A variable with the name '{0}' already exists.", newVariable.Name));
                    }
                }
            }

            return violations;
        }
        #endregion

        #region Radio Channels
        /// <summary>
        /// A null list yields an empty result instead of failing.
        /// </summary>
        public ScenarioValidationResult CheckRadioChannels(ScenarioFeatureList<RadioChannelSummary> radioChannelList, IScenarioContext scenarioContext)
        {
            var violations = new ScenarioValidationResult();
            if (radioChannelList != null)
            {
                foreach (RadioChannelSummary contact in radioChannelList)
                {
                    violations.AddRange(CheckRadioChannel(contact, scenarioContext));
                }
                
            }
            return violations;
        }

        public ScenarioValidationResult CheckRadioChannel(RadioChannelSummary radioChannel, IScenarioContext scenarioContext)
        {
            return checkRadioChannel(radioChannel, radioChannel, scenarioContext);
        }

        public ScenarioValidationResult CheckRadioChannelChange(RadioChannelSummary originalChannel, RadioChannelSummary newChannel, IScenarioContext scenarioContext)
        {
            return checkRadioChannel(originalChannel, newChannel, scenarioContext);
        }

        /// <summary>
        /// The id is checked first, so a channel with no id is not checked for a name or for
        /// duplicates. Id and name are compared separately: another channel that shares both adds
        /// two errors.
        /// </summary>
        private ScenarioValidationResult checkRadioChannel(RadioChannelSummary originalChannel, RadioChannelSummary newChannel, IScenarioContext scenarioContext)
        {
            var violations = new ScenarioValidationResult();
            if (string.IsNullOrEmpty(newChannel.Id))
            {
                violations.AddError(newChannel.Key, "All radio channels must have an id.");
            }
            else if (string.IsNullOrEmpty(newChannel.Name))
            {
                violations.AddError(newChannel.Key, "All radio channels must have a name.");
            }
            else
            {
                foreach (RadioChannelSummary channel in scenarioContext.Details.Features.RadioChannelsInvolved)
                {
                    if (channel == originalChannel)
                        continue;

                    if (channel.Id == newChannel.Id)
                    {
                        violations.AddError(newChannel.Key, string.Format("A channel with the id '{0}' already exists.", newChannel.Id));
                    }
                    if (channel.Name == newChannel.Name)
                    {
                        violations.AddError(newChannel.Key, string.Format("A channel with the name '{0}' already exists.", newChannel.Name));
                    }
                }
            }

            return violations;
        }
        #endregion

        #region Procedure Documents
        /// <summary>
        /// A null list yields an empty result instead of failing.
        /// </summary>
        public ScenarioValidationResult CheckProcedureDocuments(ScenarioFeatureList<ProcedureDocumentSummary> procedureDocumentList, IScenarioContext scenarioContext)
        {
            var violations = new ScenarioValidationResult();
            if (procedureDocumentList != null)
            {
                foreach (ProcedureDocumentSummary procedureDocument in procedureDocumentList)
                {
                    violations.AddRange(CheckProcedureDocument(procedureDocument, scenarioContext));
                }
                
            }
            return violations;
        }

        public ScenarioValidationResult CheckProcedureDocument(ProcedureDocumentSummary procedureDocument, IScenarioContext scenarioContext)
        {
            return checkProcedureDocument(procedureDocument, procedureDocument, scenarioContext);
        }

        public ScenarioValidationResult CheckProcedureDocumentChange(ProcedureDocumentSummary original_procedure_document, ProcedureDocumentSummary new_procedure_document, IScenarioContext scenarioContext)
        {
            return checkProcedureDocument(original_procedure_document, new_procedure_document, scenarioContext);
        }

        /// <summary>
        /// A missing name is an error and ends the check. A missing URL and a duplicate name are
        /// added with AddWarning rather than AddError, and each other document with the same name
        /// adds its own warning.
        /// </summary>
        private ScenarioValidationResult checkProcedureDocument(ProcedureDocumentSummary original_procedure_document, ProcedureDocumentSummary new_procedure_document, IScenarioContext scenarioContext)
        {
            var violations = new ScenarioValidationResult();
            if (string.IsNullOrEmpty(new_procedure_document.DocumentName))
            {
                violations.AddError(new_procedure_document.Key, "One or more procedure documents has not been given a name.");
            }
            else
            {
                if (string.IsNullOrEmpty(new_procedure_document.DocumentUrl))
                {
                    violations.AddWarning(new_procedure_document.Key, string.Format("Procedure document '{0}' has not been given a valid URL.", new_procedure_document.DocumentName));
                }

                foreach (ProcedureDocumentSummary procedureDocument in scenarioContext.Details.Features.ProcedureDocumentsAvailable)
                {
                    if (procedureDocument == original_procedure_document)
                    {
                        continue;
                    }

                    if (procedureDocument.DocumentName == new_procedure_document.DocumentName)
                    {
                        violations.AddWarning(new_procedure_document.Key, string.Format("A procedure document with the name '{0}' already exists.", new_procedure_document.DocumentName));
                    }
                }
            }

            return violations;
        }
        #endregion

        #region Whiteboards
        /// <summary>
        /// A null list yields an empty result instead of failing.
        /// </summary>
        public ScenarioValidationResult CheckWhiteboardImages(ScenarioFeatureList<WhiteboardImageSummary> whiteboardImagesInvolved, IScenarioContext scenarioContext)
        {
            var violations = new ScenarioValidationResult();
            if (whiteboardImagesInvolved != null)
            {
                foreach (WhiteboardImageSummary whiteboardImage in whiteboardImagesInvolved)
                {
                    violations.AddRange(CheckWhiteboardImage(whiteboardImage, scenarioContext));
                }

            }
            return violations;
        }

        public ScenarioValidationResult CheckWhiteboardImage(WhiteboardImageSummary whiteboardImage, IScenarioContext scenarioContext)
        {
            return checkWhiteboardImage(whiteboardImage, whiteboardImage, scenarioContext);
        }

        public ScenarioValidationResult CheckWhiteboardImageChange(WhiteboardImageSummary original_whiteboard_image, WhiteboardImageSummary new_whiteboard_image, IScenarioContext scenarioContext)
        {
            return checkWhiteboardImage(original_whiteboard_image, new_whiteboard_image, scenarioContext);
        }

        /// <summary>
        /// Only a missing ImageContentId is reported; whiteboard images are not compared with each
        /// other.
        /// </summary>
        private ScenarioValidationResult checkWhiteboardImage(WhiteboardImageSummary originalwhiteboardImage, WhiteboardImageSummary newWhiteboardImage, IScenarioContext scenarioContext)
        {
            var violations = new ScenarioValidationResult();
            if (string.IsNullOrEmpty(newWhiteboardImage.ImageContentId))
            {
                violations.AddError(newWhiteboardImage.Key, "One or more whiteboard images have missing content");
            }

            return violations;
        }
        #endregion

        #region Structure
        /// <summary>
        /// Runs the storyboard duration checks, then the inject checks (which also drive the
        /// timewarp sequence checks), then the check for simultaneous timewarps.
        /// </summary>
        public ScenarioValidationResult CheckStructure(ScenarioStructure structure, IScenarioContext scenarioContext)
        {
            var violations = new ScenarioValidationResult();
            violations.AddRange(CheckRegionDurations(structure, scenarioContext));
            violations.AddRange(CheckInjects(structure, scenarioContext));
            violations.AddRange(CheckTimewarpContent(structure, scenarioContext));
            return violations;
        }

        /// <summary>
        /// For each storyboard, groups events by start time and reports each time at which more
        /// than one event carries non-empty timewarp content. Example: three events at 30.0 s, two
        /// of them with timewarp content, give one violation naming 2 injects. Items that are not
        /// ScenarioEvents are ignored.
        /// </summary>
        public ScenarioValidationResult CheckTimewarpContent(ScenarioStructure structure, IScenarioContext scenarioContext)
        {
            var result = new ScenarioValidationResult();

            //All regions should be checked for overlapping timewarp injects
            foreach (var regionName in structure.GetScenarioRegionNames())
            {
                var allItemsOnTimeline = structure.GetScenarioRegion(regionName).GetAllItems();
                if (allItemsOnTimeline == null)
                {
                    // A storyboard that returns no item array is treated as empty, so the grouping
                    // loop runs zero times.
                    allItemsOnTimeline = new ITimelineItem[] { };
                }

                // Keys are the raw TimeInSeconds doubles, so 30.0 and 30.001 fall into separate
                // groups and are not seen as simultaneous.
                Dictionary<double, List<ScenarioEvent>> dictionaryOfTimesAndItemsAtThatTime = new Dictionary<double, List<ScenarioEvent>>();
                
                //Filter only the scenario events
                foreach (var item in allItemsOnTimeline)
                {
                    ScenarioEvent scenarioEvent = item as ScenarioEvent;
                    if (scenarioEvent != null)
                    {
                        var scenarioEventTime = scenarioEvent.TimeInSeconds;
                        if (!dictionaryOfTimesAndItemsAtThatTime.ContainsKey(scenarioEventTime))
                        {
                            dictionaryOfTimesAndItemsAtThatTime[scenarioEventTime] = new List<ScenarioEvent>();
                        }
                        dictionaryOfTimesAndItemsAtThatTime[scenarioEventTime].Add(scenarioEvent);
                    }
                }


                foreach (var scenarioEvents in dictionaryOfTimesAndItemsAtThatTime)
                {
                    var eventTime = TimeSpan.FromSeconds(scenarioEvents.Key);
                    var eventsAtThatTime = scenarioEvents.Value;
                    var timewarpCount = 0;
                    foreach (var eventAtThatTime in eventsAtThatTime)
                    {
                        
                        if (!eventAtThatTime.TimewarpContent.IsEmpty)
                        {
                            timewarpCount++;
                        }
                    }

                    // At most one violation per start time, however many timewarps collide there.
                    if (timewarpCount > 1)
                    {
                        //This OBJECT is causing a conflict of interests: many timewarps are interferring
                        string injectTimeLocation = TimeUtils.SessionTimeToString(eventTime);
                        string violationReason = string.Format("Your scenario contains {0} injects at {1} that are trying to modify the Scenario Time at the same moment in the scenario. Multi-site scenarios require that all sites are working to the same Scenario Time at all times. Please ensure that only one inject at {1} attempts to modify the scenario time on their 'Time Controls' tab.", timewarpCount, injectTimeLocation);
                        result.Add(new RulesViolation(true,
                            scenarioContext.Key,
                            string.Format("{0} injects (at {1}) are attempting to modify scenario time at the same moment.", timewarpCount, injectTimeLocation),
                            violationReason));
                    }
                }
            }
            return result;

        }

        /// <summary>
        /// Visits every storyboard's items in time order, checks each inject and flags storyboards
        /// whose latest inject starts after the storyboard ends. One TimewarpEventCheckerInfo,
        /// created as a copy of EMPTY_TIMEWARP_INFO, is passed to every CheckInject call across all
        /// storyboards, so a timewarp check can see the timewarp before it.
        /// </summary>
        public ScenarioValidationResult CheckInjects(ScenarioStructure structure, IScenarioContext scenarioContext)
        {
            var violations = new ScenarioValidationResult();
            bool injectsFound = false;
            TimewarpEventCheckerInfo timewarpInfo = new TimewarpEventCheckerInfo(TimewarpEventCheckerInfo.EMPTY_TIMEWARP_INFO);

            foreach (var regionName in structure.GetScenarioRegionNames())
            {
                // -1 marks a storyboard with no items, which keeps the overlap check below from
                // running for it.
                double timeOfLatestInject = -1;
                var region = structure.GetScenarioRegion(regionName);
                var timelineItems = new List<ITimelineItem>(region.GetAllItems());
                // Sorting first means CheckInject sees injects, and so timewarps, in ascending
                // time; items less than 0.01 s apart compare as equal and keep no guaranteed
                // order.
                timelineItems.Sort(compareTimelineItemBasedOnTime);
                // The foreach casts every item to ScenarioEvent, so any other item type on a
                // storyboard throws InvalidCastException.
                foreach (ScenarioEvent item in timelineItems)
                {
                    injectsFound = true;
                    violations.AddRange(CheckInject(item, scenarioContext, timewarpInfo));
                    if (timeOfLatestInject < item.TimeInSeconds)
                        timeOfLatestInject = item.TimeInSeconds;
                }

                if (timeOfLatestInject >= 0)
                {
                    // Example: a 60-second storyboard whose latest inject starts at 75 s gets one
                    // violation, however many injects overrun.
                    if (region.Duration < timeOfLatestInject)
                    {
                        violations.Add(new RulesViolation(false, ScenarioElementKey.CreateRegionKey(scenarioContext.Key, region.Guid),
                            string.Format("The storyboard '{0}' contains one or more injects that overlap the end of the storyboard.", regionName),
                            "These injects will never be received by any participants."));
                    }
                }

            }

           
            //Important not to show this warning when copying a scenario
            bool mainStoryboardExists = structure.GetScenarioRegion(ScenarioStructure.MAIN_TIMELINE_NAME) != null;
            // Reached only when no storyboard holds any item; the message then depends on whether
            // the main storyboard exists.
            if (!injectsFound)
            {
                if (mainStoryboardExists)
                {
                    violations.Add(new RulesViolation(false, ScenarioElementKey.NullKey, "Scenario contains no injects.", "You can add injects to your scenario by dragging them from the inject palette at the top of the screen."));
                }
                else
                {
                    violations.Add(new RulesViolation(true, ScenarioElementKey.NullKey, "Scenario contains no storyboards.", "This should be impossible. Please contact Obnotix for more information."));

                }
            }

            return violations;
        }

        /// <summary>
        /// Orders items by TimeInSeconds and treats differences under 0.01 s as equal. Example:
        /// 10.004 against 10.0 gives 0, 9.5 against 10.0 gives -1, and 10.5 against 10.0 gives 1.
        /// </summary>
        private int compareTimelineItemBasedOnTime(ITimelineItem item1, ITimelineItem item2)
        {
            var timeDifference = item1.TimeInSeconds - item2.TimeInSeconds;
            if (Math.Abs(timeDifference) < 0.01f) return 0;
            if (timeDifference < 0) return -1;
            return 1;//This is not an equal relationship, since 'equal' is defined as being very close.
        }

        /// <summary>
        /// Each storyboard shorter than 20 seconds adds its own violation, keyed to the scenario
        /// rather than to the storyboard. Example: storyboards of 15 s and 45 s give one violation.
        /// </summary>
        public ScenarioValidationResult CheckRegionDurations(ScenarioStructure structure, IScenarioContext scenarioContext)
        {
            var violations = new ScenarioValidationResult();
            foreach (var regionName in structure.GetScenarioRegionNames())
            {
                if (structure.GetScenarioRegion(regionName).Duration < 20)
                {
                    violations.Add(new RulesViolation(false, scenarioContext.Key, "A storyboard in your scenario is too short.", string.Format("All storyboard should be at least {0} seconds in duration.", 20)));
                }
            }
            return violations;
        }
        #endregion

        #region Injects
        /// <summary>
        /// Checks the inject's content rules, then each script effect. The inject is passed along
        /// so that effect messages and keys refer to it.
        /// </summary>
        public ScenarioValidationResult CheckInject(ScenarioEvent inject, IScenarioContext scenarioContext, TimewarpEventCheckerInfo lastTimewarpInfo)
        {
            var violations = new ScenarioValidationResult();

            violations.AddRange(checkInjectContent(inject, scenarioContext, lastTimewarpInfo));

            // As in CheckDetails, a non-null Script that is not a SimulationScript throws
            // InvalidCastException here.
            var simulationScript = (SimulationScript)(object)inject.Script;
            if (simulationScript != null)
            {
                foreach (var simEffect in simulationScript)
                {
                    violations.AddRange(CheckScriptEffect(inject, simEffect, scenarioContext));
                }
            }


            return violations;

        }



        private ScenarioValidationResult checkInjectContent(ScenarioEvent inject, IScenarioContext scenarioContext, TimewarpEventCheckerInfo lastTimeWarpInfo)
        {
            var violations = new ScenarioValidationResult();

            // Autofac's ResolveOptionalKeyed returns null when nothing is registered under this
            // key, which sends the inject to the built-in switch below.
            var plugin = _lifetimeScope.ResolveOptionalKeyed<IScenarioInjectSupport>(inject.EventType.ToString());
            if (plugin != null)
            {
                validateSynopsis(inject, scenarioContext, violations);

                // The plugin receives this method's violations collection through the context, so
                // what it adds lands in the same result.
                var validationContext = new ScenarioInjectValidationContext(inject, scenarioContext, violations);
                var injectCustomData = plugin.GetCustomData(inject);

                plugin.ValidateCustomData(validationContext, injectCustomData);

                // Null custom data or a null id list become an empty list, so no downloads are
                // attempted.
                var contentIds = injectCustomData?.GetAllUsedContentIds()?.ToList() ?? new List<string>();
                foreach (var contentId in contentIds)
                {
                    validateContentIdExists(inject, contentId, violations);
                }
            }
            else
            {

                switch (inject.EventType)
                {
                    case ScenarioEventType.Information:
                        violations.AddRange(checkInformationInject(inject, scenarioContext));
                        break;
                    case ScenarioEventType.PlayAudio:
                        violations.AddRange(checkPlayAudioInject(inject, scenarioContext));
                        break;
                    case ScenarioEventType.PlayFlash:
                        violations.AddRange(checkPlayFlashInject(inject));
                        break;
                    case ScenarioEventType.PlayVideo:
                        violations.AddRange(checkPlayVideoInject(inject, scenarioContext));
                        break;
                    case ScenarioEventType.Image:
                        violations.AddRange(checkPlayImageInject(inject, scenarioContext));
                        break;
                    case ScenarioEventType.TextMessage:
                        violations.AddRange(checkTextMessageInject(inject, scenarioContext));
                        break;
                    case ScenarioEventType.RadioInject:
                        violations.AddRange(checkRadioInject(inject, scenarioContext));
                        break;
                    case ScenarioEventType.PhoneCall:
                        violations.AddRange(checkPhoneCallInject(inject, scenarioContext));
                        break;
                    case ScenarioEventType.Discussion:
                        violations.AddRange(checkDiscussionInject(inject));
                        break;
                    case ScenarioEventType.Whiteboard:
                        violations.AddRange(checkWhiteboardInject(inject));
                        break;
                    case ScenarioEventType.Timewarp:
                        //We only ever retrieve the results of a timewarp inject if it alters the scenario time (ie: may cause a problem)
                        violations.AddRange(checkTimewarpInject(inject, lastTimeWarpInfo, scenarioContext));
                        break;
                    default:
                        break;
                }
            }

            validateSynopsisTODOStatus(inject, scenarioContext, violations);
            validateDesignNotesTODOStatus(inject, scenarioContext, violations);

            return violations;
        }

        /// <summary>
        /// Works out the scenario time the previous timewarp implies at this inject, then compares
        /// it with this timewarp's target. Backward jumps and forward jumps under
        /// MINIMUM_TIMEWARP_SECOND are errors. Afterwards the shared info is updated so that the
        /// next timewarp is measured from this one.
        /// </summary>
        private IEnumerable<RulesViolation> checkTimewarpInject(ScenarioEvent inject, TimewarpEventCheckerInfo lastTimewarpInfo, IScenarioContext scenarioContext)
        {
            var violations = new ScenarioValidationResult();

            // Tabletop exercises skip the sequence check, and so does the case where the shared
            // info still equals EMPTY_TIMEWARP_INFO.
            if (!lastTimewarpInfo.Equals(TimewarpEventCheckerInfo.EMPTY_TIMEWARP_INFO) && scenarioContext.Details.ScenarioType != ScenarioType.TabletopExercise)
            {
                // Direct cast: contents of any other type throw InvalidCastException.
                var timeWarpContent = (TimeWarpContent)inject.EventContents;

                // Example: the previous timewarp sat at 100 s and targeted 09:00:00, and this
                // inject is at 160 s, so the current scenario time is 09:01:00. An absolute target
                // of 09:00:30 is a backward jump, and 09:01:05 is under 10 seconds ahead.
                var lastScenarioTime = lastTimewarpInfo.TargetTime + TimeSpan.FromSeconds(inject.TimeInSeconds - lastTimewarpInfo.EventTime);

                DateTime targetTime;
                if (timeWarpContent.Type == TimeWarpContent.TimeWarpType.AbsoluteTime)
                {
                    targetTime = timeWarpContent.AbsoluteTime;
                    if (targetTime < lastScenarioTime)
                    {
                        string synopsis = string.Format("The timewarp at {0} jump backwards in time.", timeOf(inject));
                        string description = string.Format("Attempting to timewarp from \"{0}\" to \"{1}\".", lastScenarioTime.ToString("F"), targetTime.ToString("F"));
                        violations.AddError(new RulesViolation(true, inject.Key, synopsis, description));
                    }
                    else if (targetTime < lastScenarioTime + MINIMUM_TIMEWARP_SECOND)
                    {
                        string synopsis = string.Format("The timewarp at time {0} needs to jump forwards in time by a greater amount to warrant having a timewarp.", timeOf(inject));
                        string description = string.Format("Attempting to timewarp from \"{0}\" to \"{1}\".", lastScenarioTime.ToString("F"), targetTime.ToString("F"));
                        violations.AddError(new RulesViolation(true, inject.Key, synopsis, description));
                    }
                }

                else if (timeWarpContent.Type == TimeWarpContent.TimeWarpType.RelativeBackward)
                {
                    // The target is computed only for the message and for the shared info below; a
                    // relative-backward warp is reported whatever its amount.
                    targetTime = lastScenarioTime - timeWarpContent.RelativeTime;
                    //The timewarp is jumping backwards in any case.
                    {
                        string synopsis = string.Format("The timewarp at {0} jump backwards in time.", timeOf(inject));
                        string description = string.Format("Attempting to timewarp from \"{0}\" to \"{1}\".", lastScenarioTime.ToString("F"), targetTime.ToString("F"));
                        violations.AddError(new RulesViolation(true, inject.Key, synopsis, description));
                    }
                }
                else if (timeWarpContent.Type == TimeWarpContent.TimeWarpType.RelativeForward)
                {
                    targetTime = lastScenarioTime + timeWarpContent.RelativeTime;

                    // Example: a relative jump of 5 seconds lands under MINIMUM_TIMEWARP_SECOND
                    // ahead and is reported; 10 seconds or more passes.
                    if (targetTime < lastScenarioTime + MINIMUM_TIMEWARP_SECOND)
                    {
                        string synopsis = string.Format("The timewarp at time {0} needs to jump forwards in time by a greater amount to warrant having a timewarp.", timeOf(inject));
                        string description = string.Format("Attempting to timewarp from \"{0}\" to \"{1}\".", lastScenarioTime.ToString("F"), targetTime.ToString("F"));
                        violations.AddError(new RulesViolation(true, inject.Key, synopsis, description));
                    }
                }
                else
                {
                    // Propagates out of Check and ends the whole validation instead of producing a
                    // violation.
                    throw new ArgumentException("Unknown timewarp content type " + timeWarpContent.Type.ToString());
                }
                // Mutates the shared info so that the next timewarp's start time is projected from
                // this target; this is why one object is passed for every inject in CheckInjects.
                lastTimewarpInfo.EventTime = inject.TimeInSeconds;
                lastTimewarpInfo.TargetTime = targetTime;
            }

            return violations;
        }

        /// <summary>
        /// Information injects need only a synopsis.
        /// </summary>
        private ScenarioValidationResult checkInformationInject(ScenarioEvent inject, IScenarioContext scenarioContext)
        {
            var violations = new ScenarioValidationResult();

            validateSynopsis(inject, scenarioContext, violations);
            return violations;
        }

        /// <summary>
        /// Audio needs a non-empty content id and a synopsis; the content is not downloaded here.
        /// </summary>
        private ScenarioValidationResult checkPlayAudioInject(ScenarioEvent inject, IScenarioContext scenarioContext)
        {
            var violations = new ScenarioValidationResult();

            validateContentId(inject, scenarioContext, violations);
            validateSynopsis(inject, scenarioContext, violations);

            return violations;
        }

        /// <summary>
        /// Every flash inject produces this violation, whatever its contents.
        /// </summary>
        private ScenarioValidationResult checkPlayFlashInject(ScenarioEvent inject)
        {
            return new ScenarioValidationResult()
            {
                new RulesViolation(true, inject.Key, "Flash injects are not supported by this version of Avalanche.",
                    string.Format("You have included a flash inject at time {0} - these are not supported by this version of Avalanche. Please contact Obnotix for information on how to acquire this functionality.", timeOf(inject)))
            };
        }

        /// <summary>
        /// Flags discussion pages with more than 12 lines of synopsis text.
        /// </summary>
        private ScenarioValidationResult checkDiscussionInject(ScenarioEvent inject)
        {
            var violations = new ScenarioValidationResult();

            // CRLF is first turned into LF so that each line break counts once. A null synopsis
            // counts as one line, and a trailing newline adds one: "a\r\nb\n" gives 3.
            var lineCount = (inject.Synopsis ?? "").Replace("\r\n", "\n").Split('\n').Length;
            if (lineCount > 12)
            {
                violations.Add(new RulesViolation(true, inject.Key, "Discussion point contains too much text.",
                    string.Format("The discussion points page at time {0} contains too much text. Try splitting the discussion over multiple pages.", timeOf(inject))));
            }

            return violations;
        }

        private ScenarioValidationResult checkWhiteboardInject(ScenarioEvent inject)
        {
            var violations = new ScenarioValidationResult();
            return violations;
        }

        /// <summary>
        /// Video needs a non-empty content id and a synopsis; the content is not downloaded here.
        /// </summary>
        private ScenarioValidationResult checkPlayVideoInject(ScenarioEvent inject, IScenarioContext scenarioContext)
        {
            var violations = new ScenarioValidationResult();

            validateContentId(inject, scenarioContext, violations);
            validateSynopsis(inject, scenarioContext, violations);

            return violations;
        }

        /// <summary>
        /// Image injects need valid image data and a synopsis.
        /// </summary>
        private ScenarioValidationResult checkPlayImageInject(ScenarioEvent inject, IScenarioContext scenarioContext)
        {
            var violations = new ScenarioValidationResult();

            validateImageInjectData(inject, scenarioContext, violations);
            validateSynopsis(inject, scenarioContext, violations);

            return violations;
        }


        /// <summary>
        /// Only an attached image is checked, and only when its id is non-empty: the media is
        /// downloaded to confirm it exists. Contents that are not TextMessageData are skipped, and
        /// there is no synopsis check.
        /// </summary>
        private ScenarioValidationResult checkTextMessageInject(ScenarioEvent inject, IScenarioContext scenarioContext)
        {
            var violations = new ScenarioValidationResult();

            var injectData = inject.EventContents as TextMessageData;
            if (!string.IsNullOrEmpty(injectData?.ImageContentId))
            {
                validateContentIdExists(inject, injectData.ImageContentId, violations);
            }

            return violations;
        }

        /// <summary>
        /// Direct cast: contents of another type throw InvalidCastException, while null contents or
        /// an empty ImageContentID give the no-media violation.
        /// </summary>
        private void validateImageInjectData(ScenarioEvent inject, IScenarioContext scenarioContext, ScenarioValidationResult violations)
        {
            var contents = ((ImageInjectData)inject.EventContents);
            if (contents == null || !isValidContentId(contents.ImageContentID))
            {
                string synopsis = string.Format("{0} does not include any valid media.", getInjectShortDescription(inject));
                string description = string.Format("{0} does not have any media associated with it. Please edit the inject by importing or creating valid media.", getInjectViolationIntroText(inject, scenarioContext));
                RulesViolation violation = new RulesViolation(true, inject.Key, synopsis, description);
                violations.Add(violation);
            }
        }

        /// <summary>
        /// Every radio inject needs media and a synopsis. Only functional exercises also require
        /// RadioInjectContents naming a channel that exists in the scenario's features.
        /// </summary>
        private ScenarioValidationResult checkRadioInject(ScenarioEvent inject, IScenarioContext scenarioContext)
        {
            var violations = new ScenarioValidationResult();

            validateContentId(inject, scenarioContext, violations);
            validateSynopsis(inject, scenarioContext, violations);

            if (scenarioContext.Details.ScenarioType.IsFunctionalExercise())
            {
                var radioContents = inject.EventContents as RadioInjectContents;
                if (radioContents == null)
                {
                    violations.Add(new RulesViolation(true, inject.Key, "No radio channel specified for radio inject", "For radio injects, you must provide a radio channel on which to broadcast."));
                }
                else if (!isRadioChannelAvailable(radioContents.ChannelId, scenarioContext))
                {
                    violations.Add(new RulesViolation(true, inject.Key, "The radio channel specified does not exist.", string.Format("Your radio inject is asking to be broadcast on channel '{0}', which does not exist for this scenario. Please add this channel as a feature of the scenario, using the scenario details editor.", radioContents.ChannelId)));
                }
            }

            return violations;
        }

        /// <summary>
        /// Scans every feature, uses only the RadioChannelSummary entries and matches ids with
        /// ordinal, case-sensitive string equality; null features give false.
        /// </summary>
        private bool isRadioChannelAvailable(string channelId, IScenarioContext scenarioContext)
        {
            if (scenarioContext.Details.Features == null) return false;

            foreach (var feature in scenarioContext.Details.Features)
            {
                var radioChannel = feature as RadioChannelSummary;
                if (radioChannel != null)
                {
                    if (!string.IsNullOrEmpty(radioChannel.Id) && radioChannel.Id.Equals(channelId)) return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Any exception that escapes validatePhoneContentId becomes a single "replace the media"
        /// violation instead of ending the check, for example a download failure other than a
        /// missing file or a plan that fails to load. The synopsis is still checked afterwards.
        /// </summary>
        private ScenarioValidationResult checkPhoneCallInject(ScenarioEvent inject, IScenarioContext scenarioContext)
        {
            var violations = new ScenarioValidationResult();

            try
            {
                validatePhoneContentId(inject, scenarioContext, violations);
            }
            catch (Exception)
            {
                string description = "Validation of the media content for phone call inject at " + timeOf(inject) + " failed.";
                RulesViolation violation = new RulesViolation(true, inject.Key, description, 
                    "The media for this inject needs to be replaced.");
                violations.Add(violation);
            }
            validateSynopsis(inject, scenarioContext, violations);

            return violations;
        }

        /// <summary>
        /// With a content id, the media is downloaded. A missing file is reported. Conversation
        /// plans are refused in tabletop exercises and otherwise loaded and checked. Other file
        /// types pass. With no content id, the no-media violation is added.
        /// </summary>
        private void validatePhoneContentId(ScenarioEvent inject, IScenarioContext scenarioContext, ScenarioValidationResult violations)
        {
            if (isValidContentId(inject.ContentId))
            {
                FileDetailsInfo fileDetails;
                string path;

                //Download the content file associated
                try
                {
                    // Blocks until the download finishes; the local path and file details it
                    // returns drive the checks below.
                    _clientSystem.DownloadManager.DownloadAndBlockUntilFinish(StorageContentCategory.Content, inject.ContentId, out path, out fileDetails, true);
                }
                catch (FileNotFoundException)
                {
                    //Conversation plan cannot be found therefore the inject is no longer valid
                    var violation = new RulesViolation(true, inject.Key,
                        "The content for your phone call cannot be found");
                    violations.Add(violation);
                    return;
                }

                //We don't support CPs in Tabletop Exercises so we add a Violation
                if (scenarioContext.Details.ScenarioType == ScenarioType.TabletopExercise && fileDetails.Type == FileType.ConversationPlan)
                {
                    string intro = getInjectViolationIntroText(inject, scenarioContext);
                    string description = string.Format("{0} uses a conversation plan content.", intro);
                    RulesViolation violation = new RulesViolation(true, inject.Key, "The usage of conversation plan in tabletop scenario is unsupported.", description);
                    violations.Add(violation);
                    return;
                }

                //Being a Conversation Plan we need to do more checks
                if (fileDetails.Type == FileType.ConversationPlan)
                {
                    // Reads the whole downloaded file into memory before parsing it.
                    ConversationPlan cp = ConversationPlan.LoadFromBytes(File.ReadAllBytes(path));
                    checkConversationPlan(cp, inject, violations);
                    return;
                }
            }
            //No content available
            else
            {
                string synopsis = string.Format("{0} does not include any valid media.", getInjectShortDescription(inject));
                string description = string.Format("{0} does not have any media associated with it. Please edit the inject by importing or creating valid media.", getInjectViolationIntroText(inject, scenarioContext));
                RulesViolation violation = new RulesViolation(true, inject.Key, synopsis, description);
                violations.Add(violation);
            }
        }
        
        //Checks if a media with given contentId exists
        private void validateContentIdExists(ScenarioEvent inject, string contentId, ScenarioValidationResult violations)
        {
            // Empty ids are skipped without a violation. Only FileNotFoundException is turned into
            // a violation; other download exceptions propagate to the caller.
            if (isValidContentId(contentId))
            {
                try
                {
                    string path;
                    FileDetailsInfo fileDetails;
                    _clientSystem.DownloadManager.DownloadAndBlockUntilFinish(StorageContentCategory.Content, contentId, out path, out fileDetails, true);
                }
                catch (FileNotFoundException)
                {
                    var violation = new RulesViolation(true, inject.Key,
                        "The content for your inject cannot be found");
                    violations.Add(violation);
                    return;
                }
            }
        }


        //Checks that a Conversation Plan conforms to the latest criteria for our conversation plans
        private void checkConversationPlan(ConversationPlan conversationPlan, ScenarioEvent inject, ScenarioValidationResult violations)
        {
            // A null plan is reported as corrupted, and no validity check is run on it.
            if (conversationPlan == null)
            {
                violations.Add(new RulesViolation(true, inject.Key,
                    "The inject at " + timeOf(inject) + " contains a corrupted conversation plan.",
                    "To resolve this issue, you must remove the attached interactive conversation and recreate it."));
            }
            else
            {
                List<string> errorMessages;
                List<string> warningMessages;
                // Only the first error message is reported, while each warning becomes its own
                // violation.
                if (!conversationPlan.IsValid(out errorMessages, out warningMessages))
                {
                    violations.Add(new RulesViolation(true, inject.Key,
                        "Conversation Plan referenced is not valid.",
                        errorMessages[0]));
                }
                foreach (var warning in warningMessages)
                {
                    // Warnings pass false as the first argument, unlike the error above, which
                    // passes true.
                    violations.Add(new RulesViolation(false, inject.Key,
                        "Conversation Plan contains a potential problem.",
                        warning));
                }
            }
        }

        /// <summary>
        /// Only checks that the id is non-empty; existence on the server is not checked here.
        /// </summary>
        private void validateContentId(ScenarioEvent inject, IScenarioContext scenarioContext, ScenarioValidationResult violations)
        {
            if (!isValidContentId(inject.ContentId))
            {
                string synopsis = string.Format("{0} does not include any valid media.", getInjectShortDescription(inject));
                string description = string.Format("{0} does not have any media associated with it. Please edit the inject by importing or creating valid media.", getInjectViolationIntroText(inject, scenarioContext));
                RulesViolation violation = new RulesViolation(true, inject.Key, synopsis, description);
                violations.Add(violation);
            }
        }

        /// <summary>
        /// Adds a violation when the synopsis is null or shorter than three characters.
        /// </summary>
        private void validateSynopsis(ScenarioEvent inject, IScenarioContext scenarioContext, ScenarioValidationResult violations)
        {
            if (!isValidSynopsis(inject.Synopsis))
            {
                string description = string.Format("{0} does not have a useful synopsis. Please add a synopsis that would adequately describe (to someone facilitating or reviewing a scenario) what the inject was about.", getInjectViolationIntroText(inject, scenarioContext));
                string synopsis = string.Format("{0} does not have a descriptive synopsis.", getInjectShortDescription(inject));
                violations.Add(new RulesViolation(true, inject.Key, synopsis, description));
            }
        }

        private void validateSynopsisTODOStatus(ScenarioEvent inject, IScenarioContext scenarioContext, ScenarioValidationResult violations)
        {
            if ((inject.Synopsis ?? "").Contains("[TODO]"))
            {
                string description = string.Format("{0} has a [TODO] item that has not yet been completed. Please remove the [TODO] from its SYNOPSIS once you have completed the task it describes.", getInjectViolationIntroText(inject, scenarioContext));
                string synopsis = string.Format("{0} Task", getInjectShortDescription(inject));
                violations.Add(new RulesViolation(true, inject.Key, synopsis, description));
            }
        }

        /// <summary>
        /// Same test on the design notes, but the violation passes false as its first argument
        /// where the synopsis version passes true.
        /// </summary>
        private void validateDesignNotesTODOStatus(ScenarioEvent inject, IScenarioContext scenarioContext, ScenarioValidationResult violations)
        {
            if ((inject.DesignNotes ?? "").Contains("[TODO]"))
            {
                string description = string.Format("{0} has a [TODO] item that has not yet been completed. Please remove the [TODO] from its DESIGN NOTES editor (on the Notes tab) once you have completed the task it describes.", getInjectViolationIntroText(inject, scenarioContext));
                string synopsis = string.Format("{0} Task", getInjectShortDescription(inject));
                violations.Add(new RulesViolation(false, inject.Key, synopsis, description));
            }
        }

        /// <summary>
        /// Used in messages when the inject cannot be found on any storyboard.
        /// </summary>
        const string UNKNOWN_STORYBOARD_NAME = "<unknown>";
        /// <summary>
        /// Builds the sentence opening for inject messages from the inject's type, time and
        /// storyboard. The storyboard is the first one whose GetItemByGuid finds the inject's
        /// UniqueItemId, quoted; if none does, "&lt;unknown&gt;" is used.
        /// </summary>
        private string getInjectViolationIntroText(ScenarioEvent inject, IScenarioContext scenarioContext)
        {
            var regionName = UNKNOWN_STORYBOARD_NAME;

            var structure = scenarioContext.Structure;
            // A null list of region names is treated as empty, which leaves the storyboard name
            // unknown.
            var regionNames = structure.GetScenarioRegionNames() ?? new string[] { };
            foreach (var region in regionNames)
            {
                if (structure.GetScenarioRegion(region).GetItemByGuid(inject.UniqueItemId) != null)
                {
                    regionName = string.Format("\"{0}\"", region);
                    break;
                }
            }

            var injectType = ScenarioEvent.EventTypeToUserReadableString(inject.EventType);
            var injectTime = timeOf(inject);
            
            // With exactly one storyboard the name is left out; with none or several the
            // storyboard phrase is added, even when it is "<unknown>".
            if (regionNames.Length == 1)
            {
                return string.Format("The {0} inject at {1}", injectType, injectTime);
            }
            else
            {
                return string.Format("The {0} inject at {1} in the {2} storyboard", injectType, injectTime, regionName);
            }
        }

        private string getInjectShortDescription(ScenarioEvent inject)
        {
            return string.Format("{0} inject", ScenarioEvent.EventTypeToUserReadableString(inject.EventType));
        }

        

        /// <summary>
        /// Example: "ok" fails and "abc" passes; whitespace counts toward the three characters.
        /// </summary>
        private bool isValidSynopsis(string synopsis)
        {
            return !string.IsNullOrEmpty(synopsis) && synopsis.Length >= 3;
        }

        private bool isValidContentId(string contentId)
        {
            //We don't want to check whether the content file exists on the server because this method is called when a scenario is copied
            //or exported between sites (and the media doesn't get transferred)

            return !string.IsNullOrEmpty(contentId);
        }

        /// <summary>
        /// Formats the inject's start time in seconds with TimeUtils.SessionTimeToString for use in
        /// messages.
        /// </summary>
        private string timeOf(ScenarioEvent inject)
        {
            return TimeUtils.SessionTimeToString(inject.TimeInSeconds);
        }

        #endregion

        #region Script Effects
        /// <summary>
        /// Dispatches on the effect's runtime type; the first matching branch wins, and effect
        /// types not listed add no violations. A null inject means a start-up action from the
        /// scenario details.
        /// </summary>
        public ScenarioValidationResult CheckScriptEffect(ScenarioEvent inject, ISimEffect effect, IScenarioContext scenarioContext)
        {
            var result = new ScenarioValidationResult();

            if (effect is ApplicationLaunchEffect)
            {
                checkApplicationLaunchEffect(inject, (ApplicationLaunchEffect)effect, result);
            }
            else if (effect is ForgetRobotContactedEffect)
            {
                checkForgetRobotContactedEffect(inject, (ForgetRobotContactedEffect)effect, scenarioContext, result);
            }
            else if (effect is ChangeRobotGreetingEffect)
            {
                checkChangeRobotGreetingEffect(inject, (ChangeRobotGreetingEffect)effect, scenarioContext, result);
            }
            else if (effect is ChangeRobotVisibilityEffect)
            {
                checkChangeRobotVisibilityEffect(inject, (ChangeRobotVisibilityEffect)effect, scenarioContext, result);
            }
            else if (effect is RumbleScreenEffect)
            {
                checkRumbleScreenEffect(inject, (RumbleScreenEffect)effect, result);
            }

            return result;
        }

        /// <summary>
        /// Reports an application launch whose ApplicationName exactly matches no AppName in the
        /// supported app list. If the customization hub is not initialised or has no list, every
        /// launch effect is reported.
        /// </summary>
        private void checkApplicationLaunchEffect(ScenarioEvent inject, ApplicationLaunchEffect effect, ScenarioValidationResult violations)
        {
            bool applicationIsSupported = false;

            if (CustomizationHub.IsInitialised && CustomizationHub.MainInstance.PluginGroup.SupportedAppClients != null)
            {
                foreach (AppDetails app in CustomizationHub.MainInstance.PluginGroup.SupportedAppClients)
                {
                    if (effect.ApplicationName == app.AppName)
                    {
                        applicationIsSupported = true;
                        break;
                    }
                }
            }

            if (!applicationIsSupported)
            {
                // An inject's effect gets a key copied under the inject's key; a start-up action
                // keeps the effect's own key.
                var violationKey = inject != null ? ScenarioElementKey.CopyWithNewParent(inject.Key, effect.Key) : effect.Key;
                var synopsis = getScriptErrorViolationSynopsis(true, inject);
                violations.Add(new RulesViolation(true, violationKey, synopsis,
                                                  string.Format("This side effect is requesting to launch an unsupported application \"{0}\"", effect.ApplicationName)));
            }
        }

        /// <summary>
        /// Wording depends on the owner: a null owner produces the start-up action sentence, and
        /// otherwise the inject's time is included.
        /// </summary>
        private string getScriptErrorViolationSynopsis(bool isCritical, ScenarioEvent scriptOwner)
        {
            if (scriptOwner == null)
            {
                return "One of your scenario's start-up actions contains " + (isCritical ? "an error." : "a problem.");
            }

            return string.Format("An inject at {0} has a side effect which contains {1}", timeOf(scriptOwner), isCritical ? "an error." : "a problem.");
        }

        

        /// <summary>
        /// The robot id must exactly match a robot in the scenario. The role title is checked only
        /// when it is non-null, and then must exactly match a role title.
        /// </summary>
        private void checkForgetRobotContactedEffect(ScenarioEvent inject, ForgetRobotContactedEffect command, IScenarioContext scenarioContext, ScenarioValidationResult violations)
        {
            bool robotIdFound = false;
            bool roleTitleFound = false;

            //Check to see if the robot id exists in the exercise
            foreach (RobotSummary robot in scenarioContext.Details.Features.RobotsInvolved)
            {
                if (command.RobotId == robot.RobotId)
                {
                    robotIdFound = true;
                    break;
                }
            }

            if (!robotIdFound)
            {
                var synopsis = getScriptErrorViolationSynopsis(true, inject);
                violations.Add(new RulesViolation(true, command.Key, synopsis,
                    string.Format("A side effect attached to an inject has an invalid robot id \"{0}\"", command.RobotId)));
            }
            //Only lookup the roleTitle if need to lookup
            if (command.RoleTitle != null)
            {
                //Check to see if the role title exists in the exercise 
                foreach (RoleSummary role in scenarioContext.Details.Features.RolesInvolved)
                {
                    if (command.RoleTitle == role.Title)
                    {
                        roleTitleFound = true;
                        break;
                    }
                }

                if (!roleTitleFound)
                {
                    //RoleTitle is not required, it just needs to have a value if not null.
                    violations.Add(new RulesViolation(true, command.Key, "Invalid role title.",
                        string.Format("Invalid role title \"{0}\"", command.RoleTitle)));
                }
            }
        }

        /// <summary>
        /// Looks up the robot by exact id; a null or empty id gets its own wording in the message.
        /// Each greeting content id that is set is then passed to contentFileExistsOnServer.
        /// </summary>
        private void checkChangeRobotGreetingEffect(ScenarioEvent inject, ChangeRobotGreetingEffect command, IScenarioContext scenarioContext, ScenarioValidationResult violations)
        {
            bool robotFound = false;
            string synopsis = getScriptErrorViolationSynopsis(true, inject);

            foreach (RobotSummary robot in scenarioContext.Details.Features.RobotsInvolved)
            {
                if (command.RobotId == robot.RobotId)
                {
                    robotFound = true;
                    break;
                }
            }

            if (!robotFound)
            {
                var robotName = string.IsNullOrEmpty(command.RobotId) ? "without specifying which robot" : string.Format("for an unknown robot '{0}'", command.RobotId);
                violations.Add(new RulesViolation(true, command.Key, synopsis,
                    string.Format("You have requested to change a robot's phone behaviour {0}", robotName)));
            }

            if (command.ContentIdForNewHelloGreeting != null && !contentFileExistsOnServer(command.ContentIdForNewHelloGreeting))
            {
                violations.Add(new RulesViolation(true, command.Key, synopsis,
                    string.Format("Invalid hello greeting path \"{0}\"", command.ContentIdForNewHelloGreeting)));
            }

            if (command.ContentIdForNewGoodbyeGreeting != null && !contentFileExistsOnServer(command.ContentIdForNewGoodbyeGreeting))
            {
                violations.Add(new RulesViolation(true, command.Key, synopsis,
                    string.Format("Invalid goodbye greeting\"{0}\"", command.ContentIdForNewGoodbyeGreeting)));
            }
        }

        private bool contentFileExistsOnServer(string contentId)
        {
            return true;
        }

        /// <summary>
        /// An empty RobotIds list gives one violation and ends the check. Otherwise each id not
        /// found among the scenario's robots adds its own violation. Example: ids "a", "b" and "c"
        /// with only "b" known give two violations.
        /// </summary>
        private void checkChangeRobotVisibilityEffect(ScenarioEvent inject, ChangeRobotVisibilityEffect command, IScenarioContext scenarioContext, ScenarioValidationResult violations)
        {
            string synopsis = getScriptErrorViolationSynopsis(true, inject);

            if (command.RobotIds.Count == 0)
            {
                violations.Add(new RulesViolation(true, command.Key, synopsis,
                    "You have selected to change a robot's visibility, however no robot is selected."));
                return;
            }

            ScenarioFeatures features = scenarioContext.Details.Features;
            foreach (string robotId in command.RobotIds)
            {
                bool robotFound = false;
                foreach (RobotSummary robot in features.RobotsInvolved)
                {
                    if (robotId == robot.RobotId)
                    {
                        robotFound = true;
                        break;
                    }
                }
                if (!robotFound)
                {
                    violations.Add(new RulesViolation(true, command.Key, synopsis,
                        string.Format("Your Change Robot Visibility side effect refers to a robot called \"{0}\" which is not known in the scenario", robotId)));
                }
            }
        }

        /// <summary>
        /// Durations of zero or less are reported, for example 0 or -1; any positive value passes.
        /// The violation passes false as its first argument.
        /// </summary>
        void checkRumbleScreenEffect(ScenarioEvent inject, RumbleScreenEffect effect, ScenarioValidationResult violations)
        {
            if (effect.DurationInSeconds <= 0)
            {
                string synopsis = getScriptErrorViolationSynopsis(true, inject);
                violations.Add(new RulesViolation(false, effect.Key, synopsis,
                    "You have requested a zero second screen rumble. A screen rumble must last for at least one second otherwise it isn't a screen rumble"));
            }
        }
        #endregion

        #region scenario checker
        /// <summary>
        /// Tabletop exercises get their own rules; every other scenario type goes to the functional
        /// branch.
        /// </summary>
        private ScenarioValidationResult CheckScenarioTypeSpecificRules(ScenarioDetails details, ScenarioStructure structure)
        {
            if (details.ScenarioType.IsTabletopExercise())
            {
                return checkTabletopSpecificRules(details, structure);
            }
            else
            {
                return checkFunctionalSpecificRules(details, structure);
            }
        }
        
        /// <summary>
        /// Reads the length and name of the reserved region at the start of the main storyboard.
        /// When that length is positive, any item between time 0 and the reserved duration on the
        /// main storyboard adds one violation.
        /// </summary>
        private ScenarioValidationResult checkTabletopSpecificRules(ScenarioDetails details, ScenarioStructure structure)
        {
            var violations = new ScenarioValidationResult();

            double reservedRegionDuration;
            string timelineName;
            ScenarioUtils.GetReservedRegionInformation(details, ScenarioStructure.MAIN_TIMELINE_NAME, out reservedRegionDuration, out timelineName);

            if (reservedRegionDuration > 0)
            {
                var reservedRegion = structure.GetScenarioRegion(ScenarioStructure.MAIN_TIMELINE_NAME);
                var itemsInReservedRegion = reservedRegion.GetItemsInTimeRange(0, reservedRegionDuration);
                // Castle's IsNullOrEmpty extension treats a null result and an empty collection
                // alike, so either adds no violation.
                if (!itemsInReservedRegion.IsNullOrEmpty())
                {
                    violations.AddError(new RulesViolation(true, reservedRegion.Key, string.Format("Your main storyboard has injects overlapping the region reserved for {0}", timelineName),
                    "This will be automatically fixed for you next time you edit your storyboard."));
                }
            }

            return violations;
        }

        private ScenarioValidationResult checkFunctionalSpecificRules(ScenarioDetails details, ScenarioStructure structure)
        {
            var violations = new ScenarioValidationResult();

            return violations;
        }
        #endregion

        #region Assessment
        public ScenarioValidationResult CheckAssessment(AssessmentGuide assessment, IScenarioContext scenarioContext)
        {
            return new ScenarioValidationResult();
        }
        #endregion
    }
}

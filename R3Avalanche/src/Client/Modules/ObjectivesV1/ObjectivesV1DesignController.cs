/*
 * Keeps the objectives and capabilities of a scenario design in an ObjectivesV1ScenarioData object
 * read from the scenario details' custom data, and applies add, change and delete requests that
 * arrive through the MvvmLight messenger. Start loads that data and registers the handlers, and
 * Dispose unregisters the same five. Each request handler picks objective and capability items out
 * by type. For each kind it calls NotifyItemsChanging, edits the in-memory list, writes the whole
 * data object back with SetCustomData and calls NotifyItemsChanged with the affected items. View
 * models read one-based numbers derived from list order, and item lookups, from the public
 * members.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using R3.Avalanche.Client.Extensibility;
using R3.Avalanche.Client.Framework;
using R3.Avalanche.Client.Modules;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using GalaSoft.MvvmLight.Messaging;

namespace R3.Avalanche.Client.Modules.ObjectivesV1
{
    public class ObjectivesV1DesignController : DesignScreenControllerExtensionBase
    {
        /// <summary>
        /// Loaded by fetchLatestScenarioData and replaced on each document refresh; every mutation
        /// edits it in place and then writes it back whole.
        /// </summary>
        private ObjectivesV1ScenarioData _scenarioData;

       
        /// <summary>
        ///     Initializes a new instance of the
        ///     <see cref="ObjectivesV1DesignController" />
        ///     class.
        /// </summary>
        public ObjectivesV1DesignController(
            IDisplayNameLookup displayNameLookup, IScenarioContext scenarioContext, IScenarioDesignerContext scenarioDesignerContext
            )
            : base(displayNameLookup, scenarioContext, scenarioDesignerContext)
        {
        }

        public override void Start()
        {
            // Data is loaded before any handler is registered, so the handlers never see a null
            // _scenarioData.
            fetchLatestScenarioData();
            Messenger.Default.Register<EditableItemsAddRequest>(this, processItemAddRequest);
            Messenger.Default.Register<EditableItemsChangeRequest>(this, processItemChangeRequest);
            Messenger.Default.Register<EditableItemsDeleteRequest>(this, processItemDeleteRequest);
            Messenger.Default.Register<EditableItemsChangedMessage>(this, handleItemChanged);
            Messenger.Default.Register<DocumentRefreshedMessage>(this, handleDocumentRefreshed);
        }

        protected override void fetchLatestScenarioData()
        {
            base.fetchLatestScenarioData();
            // The base call comes first because this line reads _scenarioDetails. When no custom
            // data of this type exists, an empty instance is used, and it is only stored once a
            // mutation calls SetCustomData.
            _scenarioData = _scenarioDetails.CustomData.GetCustomData<ObjectivesV1ScenarioData>() ?? new ObjectivesV1ScenarioData();
        }

        public override void Dispose()
        {
            // Unregisters exactly the five handlers that Start registers, so a new registration in
            // Start needs a matching line here.
            Messenger.Default.Unregister<EditableItemsAddRequest>(this, processItemAddRequest);
            Messenger.Default.Unregister<EditableItemsChangeRequest>(this, processItemChangeRequest);
            Messenger.Default.Unregister<EditableItemsDeleteRequest>(this, processItemDeleteRequest);
            Messenger.Default.Unregister<EditableItemsChangedMessage>(this, handleItemChanged);
            Messenger.Default.Unregister<DocumentRefreshedMessage>(this, handleDocumentRefreshed);
        }

       
        private void handleDocumentRefreshed(DocumentRefreshedMessage obj)
        {
            System.Diagnostics.Trace.WriteLine("Controller everything changed");
            // A refresh discards the in-memory data and reloads it from the scenario details.
            fetchLatestScenarioData();
        }

        private void handleItemChanged(EditableItemsChangedMessage obj)
        {
        }

        #region Public Properties

        public ObjectivesV1ScenarioData ScenarioData {
            get { return _scenarioData; }
        }

        public string ScenarioFrameworkId {
            get { return _scenarioDetails.FrameworkId; }
        }

        public bool IsCapabilityFeatureEnabled {
            get {
                // Exact, case-sensitive comparison against three framework ids; a null id or any
                // other id gives false.
                string frameworkId = _scenarioDetails.FrameworkId;
                return frameworkId == "HSEEP2013"
                       || frameworkId == "Advanced"
                       || frameworkId == "CDEM";
            }
        }

        public int GetObjectiveNumber(Guid objectiveId)
        {
            if (_scenarioData == null || _scenarioData.Objectives == null) {
                return 0;
            }
            // FindIndex is zero-based and returns -1 when nothing matches. So the third objective
            // gives 2 + 1 = 3, and an unknown id gives 0.
            return _scenarioData.Objectives.FindIndex(o => o.Guid == objectiveId) + 1;
        }


        /// <summary>
        /// Numbers a capability by its position among only those capabilities with the same
        /// ObjectiveId, in list order. For example, if objective A owns X, Y and Z, Y gives 2. A
        /// capability that is not found, or that is filed under another objective, gives -1 + 1 =
        /// 0.
        /// </summary>
        public int GetCapabilityNumberWithinObjective(Guid capabilityId, Guid objectiveId)
        {
            return
                _scenarioData.Capabilities.Where(c => c.ObjectiveId == objectiveId).Select(c => c.Guid).ToList().
                    IndexOf(capabilityId) + 1;
        }


        /// <summary>
        /// Returns a new list in stored order; the capability objects in it are the ones held in
        /// _scenarioData.
        /// </summary>
        public List<ScenarioCapabilityV1> GetCapabilitiesForObjective(Guid objectiveId)
        {
            return _scenarioData.Capabilities.Where(c => c.ObjectiveId == objectiveId).ToList();
        }

        /// <summary>
        /// Processes an add request for the relevant data handled by this extension.
        /// </summary>
        /// <param name="addRequest"></param>
        [SuppressMessage("ReSharper", "CanBeReplacedWithTryCastAndCheckForNull")]
        protected override void processItemAddRequest(EditableItemsAddRequest addRequest)
        {
            // Objectives are handled before capabilities, each kind with its own pair of change
            // notifications; items of any other type are ignored.
            var objectives = addRequest.Items.OfType<ScenarioObjectiveV1>().ToList();
            if (objectives.Any()) {
                addObjectives(addRequest.Executor, objectives);
            }


            var capabilities = addRequest.Items.OfType<ScenarioCapabilityV1>().ToList();
            if (capabilities.Any()) {
                addCapabilities(addRequest.Executor, capabilities);
            }
        }

       
        protected override void processItemChangeRequest(EditableItemsChangeRequest changeRequest)
        {
            var objectives = changeRequest.Items.OfType<ScenarioObjectiveV1>().ToList();
            if (objectives.Any()) {
                updateObjectives(changeRequest.Executor, objectives);
            }

            var capabilities = changeRequest.Items.OfType<ScenarioCapabilityV1>().ToList();
            if (capabilities.Any()) {
                updateCapabilities(changeRequest.Executor, capabilities);
            }

            var scenarioDetails = changeRequest.Items.OfType<ScenarioDetails>().FirstOrDefault();
            if (scenarioDetails != null)
            {
                // Only the first ScenarioDetails in the request is taken. The objective and
                // capability updates above were written through the previous details, and later
                // SetCustomData calls go to this instance. _scenarioData is not reloaded from it.
                _scenarioDetails = scenarioDetails;
            }
        }

        /// <summary>
        /// Processes a delete request for the relevant data handled by this extension.
        /// </summary>
        /// <param name="deleteRequest"></param>
        [SuppressMessage("ReSharper", "CanBeReplacedWithTryCastAndCheckForNull")]
        protected override void processItemDeleteRequest(EditableItemsDeleteRequest deleteRequest)
        {
            var objectives = deleteRequest.Items.OfType<ScenarioObjectiveV1>().ToList();
            if (objectives.Any()) {
                deleteObjectives(deleteRequest.Executor, objectives);
            }

            var capabilities = deleteRequest.Items.OfType<ScenarioCapabilityV1>().ToList();
            if (capabilities.Any()) {
                deleteCapabilities(deleteRequest.Executor, capabilities);
            }
        }

        private void addObjectives(object executor, List<ScenarioObjectiveV1> objectives)
        {
            // The changing notice goes out before the list is touched, and the changed notice goes
            // out after SetCustomData has stored the result. Every mutation method below keeps
            // this order.
            ExtensionUtils.NotifyItemsChanging(executor);

            // Apply the change to our local data
            foreach (ScenarioObjectiveV1 item in objectives) {
                _scenarioData.Objectives.Add(item);
            }

           
            // The whole data object is written back, not only the new objectives.
            _scenarioDetails.CustomData.SetCustomData(_scenarioData);

            ExtensionUtils.NotifyItemsChanged(executor, objectives);

            // Now select these added items
            ExtensionUtils.NotifyItemsSelectionRequest(executor, objectives);
        }

        private void addCapabilities(object executor, List<ScenarioCapabilityV1> capabilities)
        {
            ExtensionUtils.NotifyItemsChanging(executor);

            // Apply the change to our local data
            foreach (ScenarioCapabilityV1 item in capabilities) {
                _scenarioData.Capabilities.Add(item);
            }

          
            _scenarioDetails.CustomData.SetCustomData(_scenarioData);

            ExtensionUtils.NotifyItemsChanged(executor, capabilities);
        }

        private void updateObjectives(object executor, List<ScenarioObjectiveV1> objectives)
        {
            ExtensionUtils.NotifyItemsChanging(executor);

            foreach (ScenarioObjectiveV1 item in objectives) {
                // Find and update/insert in our collection
                ExtensionUtils.UpdateOrAddToList(_scenarioData.Objectives, item, false);
            }

            _scenarioDetails.CustomData.SetCustomData(_scenarioData);

            ExtensionUtils.NotifyItemsChanged(executor, objectives);
        }

        private void updateCapabilities(object executor, List<ScenarioCapabilityV1> capabilities)
        {
            ExtensionUtils.NotifyItemsChanging(executor);

            foreach (ScenarioCapabilityV1 capability in capabilities) {
                // If we detect the guid is there, but the objective id is not the same, force add it
                bool forceAddItem = _scenarioData.Capabilities.FirstOrDefault(c => c.Guid == capability.Guid)?.ObjectiveId !=
                                    capability.ObjectiveId;
                // forceAddItem is true when no stored capability has this Guid, because the null
                // from ?. never equals a Guid. It is also true when the stored one has a different
                // ObjectiveId, e.g. X moved from objective A to B. It is false only when the Guid
                // already exists under the same objective.
                ExtensionUtils.UpdateOrAddToList(_scenarioData.Capabilities, capability, forceAddItem);
            }

           
            _scenarioDetails.CustomData.SetCustomData(_scenarioData);

            ExtensionUtils.NotifyItemsChanged(executor, capabilities);
        }

        private void deleteObjectives(object executor, List<ScenarioObjectiveV1> objectives)
        {
            ExtensionUtils.NotifyItemsChanging(executor);

            foreach (ScenarioObjectiveV1 objective in objectives) {
                // RemoveAll drops every entry with the Guid, so duplicates go too, and an unknown
                // Guid changes nothing. Capabilities whose ObjectiveId names a deleted objective
                // stay in the Capabilities list.
                _scenarioData.Objectives.RemoveAll(s => s.Guid == objective.Guid);
            }
            _scenarioDetails.CustomData.SetCustomData(_scenarioData);

            ExtensionUtils.NotifyItemsChanged(executor, objectives);
        }

        private void deleteCapabilities(object executor, List<ScenarioCapabilityV1> capabilities)
        {
            ExtensionUtils.NotifyItemsChanging(executor);

            foreach (ScenarioCapabilityV1 capability in capabilities) {
                // Matching is by Guid only; the request item's ObjectiveId is not checked.
                _scenarioData.Capabilities.RemoveAll(s => s.Guid == capability.Guid);
            }

           
            _scenarioDetails.CustomData.SetCustomData(_scenarioData);

            ExtensionUtils.NotifyItemsChanged(executor, capabilities);
        }

        /// <summary>Check if objective ID is known</summary>
        /// <param name="objectiveId">Id of objective to check</param>
        /// <returns>True if known, false if not</returns>
        public bool IsObjectiveKnown(Guid objectiveId)
        {
            return _scenarioData.Objectives.Any(s => s.Guid == objectiveId);
        }

        /// <summary>Check if Capability ID is known</summary>
        /// <param name="CapabilityId">Id of Capability to check</param>
        /// <returns>True if known, false if not</returns>
        public bool IsCapabilityKnown(Guid CapabilityId)
        {
            return _scenarioData.Capabilities.Any(s => s.Guid == CapabilityId);
        }

        /// <summary>Get the Capability</summary>
        /// <param name="capabilityId">Id of Capability to get</param>
        /// <returns>Capability requested</returns>
        public ScenarioCapabilityV1 GetCapability(Guid capabilityId)
        {
            // Returns null when no capability has the Guid; if the Guid repeats, the first match
            // wins.
            return _scenarioData.Capabilities.FirstOrDefault(i => i.Guid == capabilityId);
        }



        /// <summary>Get the objective</summary>
        /// <param name="objectiveId">Id of objective to get</param>
        /// <returns>Objective requested</returns>
        public ScenarioObjectiveV1 GetObjective(Guid objectiveId)
        {
            return _scenarioData.Objectives.FirstOrDefault(s => s.Guid == objectiveId);
        }

        /// <summary>Get all Objectives.  List to work with is complete.</summary>
        /// <returns>All Objectives as a list</returns>
        public List<ScenarioObjectiveV1> GetObjectives()
        {
            // ToList builds a new list, so callers can add or remove entries without touching the
            // stored objectives; the objects themselves are shared.
            return _scenarioData.Objectives.ToList();
        }


        #endregion
    }
}

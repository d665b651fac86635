/*
 * Editor view model for an exercise's objectives and the capabilities under them. It keeps one
 * view model per objective and one per capability, each keyed by Guid. The objective views form
 * TopLevelViews, and each holds its capability views in CapabilityViews. refreshFromDocument
 * rebuilds both maps from the controller. handleItemsChanged updates them one item at a time: it
 * adds views for new items, drops views the controller no longer knows, and moves a capability
 * view to another objective when its ObjectiveId changes. Edits made through this view model's
 * properties and commands go out as change or add requests. The properties themselves read their
 * values back from the controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using R3.Avalanche.Client.Extensibility;
using R3.Avalanche.Client.Modules.ObjectivesV1;
using R3.Avalanche.Controls;
using R3.Avalanche.Types;
using R3.Avalanche.Client.Common;

namespace R3.Avalanche.Client.Framework
{
	public class ObjectivesV1DesignEditorViewModel : ExtensionEditorViewModelBase
	{
		private readonly ObjectivesV1DesignController _controller;
		/// <summary>
		/// Objective views keyed by objective Guid. Their Values make up TopLevelViews.
		/// </summary>
		private readonly Dictionary<Guid, ScenarioObjectiveV1ViewModel> _objectiveViews;
		/// <summary>
		/// Every capability view keyed by capability Guid, whichever objective view currently holds
		/// it.
		/// </summary>
		private readonly Dictionary<Guid, ScenarioCapabilityV1ViewModel> _capabilityViews;


		private readonly RelayCommand _addObjectiveCommand;

		public ObjectivesV1DesignEditorViewModel(ILifetimeScope lifetimeScope, ObjectivesV1DesignController controller)
			: base(lifetimeScope)
		{
			_controller = controller;
			_objectiveViews = new Dictionary<Guid, ScenarioObjectiveV1ViewModel>();
			_capabilityViews = new Dictionary<Guid, ScenarioCapabilityV1ViewModel>();

			_addObjectiveCommand = new RelayCommand(addObjective_Execute);
		}

		protected override void handleItemsChanged(IEnumerable<IGuiEditableItem> changedItems)
		{
			List<ScenarioObjectiveV1> changedObjectives =
				changedItems.OfType<ScenarioObjectiveV1>().ToList();
			List<ScenarioCapabilityV1> changedCapabilities =
				changedItems.OfType<ScenarioCapabilityV1>().ToList();
			ScenarioDetails scenarioDetails = changedItems.OfType<ScenarioDetails>().FirstOrDefault();

			// Objectives are handled before capabilities. A capability whose objective arrives in
			// the same batch therefore finds its parent view and is placed under it.
			if (changedObjectives.Any())
			{
				handleObjectivesChanged(changedObjectives);
			}

			if (changedCapabilities.Any())
			{
				handleCapabilitiesChanged(changedCapabilities);
			}

			if (scenarioDetails != null)
			{
				handleScenarioDetailsChanged(scenarioDetails);
			}
		}

		protected override void refreshFromDocument()
		{
			rebuildViews();
			RaisePropertyChanged("ExerciseAim");
		}

		private void handleObjectivesChanged(IEnumerable<ScenarioObjectiveV1> changedObjectives)
		{
			foreach (ScenarioObjectiveV1 changedObjective in changedObjectives)
			{
				handleObjectiveChanged(changedObjective);
			}
		}

		private void handleObjectiveChanged(ScenarioObjectiveV1 changedObjective)
		{
			// A Guid with no view counts as an addition. A known Guid the controller has dropped
			// counts as a removal. Any other change leaves the view as it is here.
			if (!_objectiveViews.ContainsKey(changedObjective.Guid))
			{
				addObjectiveView(changedObjective);
				return;
			}

			if (!_controller.IsObjectiveKnown(changedObjective.Guid))
			{
				removeObjectiveView(changedObjective.Guid);
			}
		}

		private void handleCapabilitiesChanged(IEnumerable<ScenarioCapabilityV1> changedCapabilities)
		{
			foreach (ScenarioCapabilityV1 changedCapability in changedCapabilities)
			{
				handleCapabilityChanged(changedCapability);
			}
		}

		private void handleCapabilityChanged(ScenarioCapabilityV1 changedCapability)
		{
			if (!_capabilityViews.ContainsKey(changedCapability.Guid))
			{
				addCapabilityView(changedCapability);
				return;
			}

			if (!_controller.IsCapabilityKnown(changedCapability.Guid))
			{
				removeCapabilityView(changedCapability.Guid);
				return;
			}

			// Changed objective, add/remove from new objective view
			ScenarioCapabilityV1ViewModel capabilityView = _capabilityViews[changedCapability.Guid];
			// The old parent is found by searching for the view, and the new parent by the
			// capability's ObjectiveId. Either can be null if that objective has no view.
			ScenarioObjectiveV1ViewModel oldObjectiveView =
				_objectiveViews.Values.FirstOrDefault(ov => ov.CapabilityViews.Contains(capabilityView));
			ScenarioObjectiveV1ViewModel newObjectiveView =
				_objectiveViews.Values.FirstOrDefault(ov => ov.Objective.Guid == changedCapability.ObjectiveId);

			if (oldObjectiveView != newObjectiveView)
			{
				if (oldObjectiveView != null)
				{
					oldObjectiveView.CapabilityViews.Remove(capabilityView);
				}

				if (newObjectiveView != null)
				{
					// The controller's number is 1-based, so number 3 gives index 2. A number
					// below 1 gives a negative index, and the view is appended at the end instead.
					int capabilityIndex = _controller.GetCapabilityNumberWithinObjective(capabilityView.Capability.Guid, newObjectiveView.Objective.Guid) - 1;
					if (capabilityIndex >= 0)
					{
						newObjectiveView.CapabilityViews.Insert(capabilityIndex, capabilityView);
					}
					else
					{
						newObjectiveView.CapabilityViews.Add(capabilityView);
					}
				}
			}
		}

		private void handleScenarioDetailsChanged(ScenarioDetails scenarioDetails)
		{
			RaisePropertyChanged("ExerciseAim");
		}

		// Add an objective view together with its capability views
		private ScenarioObjectiveV1ViewModel addObjectiveView(ScenarioObjectiveV1 objective)
		{
			// Views come from the Autofac scope. The named parameter passes in the model object
			// the view wraps.
			var objectiveView = _lifetimeScope.Resolve<ScenarioObjectiveV1ViewModel>(new NamedParameter("objective", objective));
			_objectiveViews[objective.Guid] = objectiveView;
			foreach (ScenarioCapabilityV1 capability in _controller.GetCapabilitiesForObjective(objective.Guid))
			{
				addCapabilityView(capability, objectiveView);
			}

			RaisePropertyChanged("TopLevelViews");
			return objectiveView;
		}

		private void removeObjectiveView(Guid objectiveId)
		{
			if (!_objectiveViews.ContainsKey(objectiveId))
			{
				return;
			}

			// The view is disposed before it leaves the map, so no view model is dropped without
			// being disposed.
			_objectiveViews[objectiveId].Dispose();
			_objectiveViews.Remove(objectiveId);
			RaisePropertyChanged("TopLevelViews");
		}

		// Remove a capability view but not its parent
		private void removeCapabilityView(Guid capabilityId)
		{
			if (!_capabilityViews.ContainsKey(capabilityId))
			{
				return;
			}

			var capabilityView = _capabilityViews[capabilityId];
			// Capability views do not store their parent, so the parent objective view is found by
			// searching every objective's list.
			var objectiveView = _objectiveViews.Values.FirstOrDefault(ov => ov.CapabilityViews.Contains(capabilityView));
			if (objectiveView != null)
			{
				objectiveView.CapabilityViews.Remove(capabilityView);
			}

			_capabilityViews.Remove(capabilityId);
		}

		// Add a capability view to an existing objective view
		private void addCapabilityView(ScenarioCapabilityV1 capability)
		{
			// A capability whose objective has no view gets no view of its own here.
			if (_objectiveViews.ContainsKey(capability.ObjectiveId))
			{
				addCapabilityView(capability, _objectiveViews[capability.ObjectiveId]);
			}
		}

		// Add a capability view to given objective view
		private void addCapabilityView(ScenarioCapabilityV1 capability, ScenarioObjectiveV1ViewModel objectiveView)
		{
			// The view is added to the given objective view and registered in the capability map,
			// so later moves and removals can find it.
			var capabilityView = _lifetimeScope.Resolve<ScenarioCapabilityV1ViewModel>(new NamedParameter("capability", capability));
			objectiveView.CapabilityViews.Add(capabilityView);
			_capabilityViews[capability.Guid] = capabilityView;
		}

		public RelayCommand AddObjectiveCommand { get { return _addObjectiveCommand; } }

		/// <summary>
		/// A new list is built from the map on each read. Adding or removing objectives raises
		/// TopLevelViews so that bindings read it again.
		/// </summary>
		public List<ScenarioObjectiveV1ViewModel> TopLevelViews { get { return _objectiveViews.Values.ToList(); } }

		private void addObjective_Execute()
		{
			// The new objective is only requested from the document here. Its view is added when
			// the change comes back through handleObjectiveChanged.
			this.RequestAddItems<ScenarioObjectiveV1>(new ScenarioObjectiveV1[] { new ScenarioObjectiveV1() });
		}

		public bool ShowAim
		{
			get
			{
				return _controller.ScenarioDetails.PlayerSettings.TabletopIncludeAimInjects;
			}
			set
			{
				// The setter changes a copy of the current ScenarioDetails through the change
				// request, not the controller's object. The getter keeps reading the controller
				// until the change is applied. The four setters below follow the same pattern.
				this.RequestChangeItems<ScenarioDetails>(new ScenarioDetails[] { new ScenarioDetails(_controller.ScenarioDetails) }, sd => sd.PlayerSettings.TabletopIncludeAimInjects = value);
			}
		}

		public bool ShowObjectives
		{
			get
			{
				return _controller.ScenarioDetails.PlayerSettings.TabletopIncludeObjectivesInjects;
			}
			set
			{
				this.RequestChangeItems<ScenarioDetails>(new ScenarioDetails[] { new ScenarioDetails(_controller.ScenarioDetails) }, sd => sd.PlayerSettings.TabletopIncludeObjectivesInjects = value);
			}
		}

		public bool ShowScope
		{
			get
			{
				return _controller.ScenarioDetails.PlayerSettings.TabletopIncludeScopeInjects;
			}
			set
			{
				this.RequestChangeItems<ScenarioDetails>(new ScenarioDetails[] { new ScenarioDetails(_controller.ScenarioDetails) }, sd => sd.PlayerSettings.TabletopIncludeScopeInjects = value);
			}
		}

		public string ExerciseAim
		{
			get
			{
				return _controller.ScenarioDetails.ExerciseAim;
			}
			set
			{
				this.RequestChangeItems<ScenarioDetails>(new ScenarioDetails[] { new ScenarioDetails(_controller.ScenarioDetails) }, sd => sd.ExerciseAim = value);
			}
		}

		public string ExerciseScope
		{
			get
			{
				return _controller.ScenarioDetails.ExerciseScope;
			}
			set
			{
				this.RequestChangeItems<ScenarioDetails>(new ScenarioDetails[] { new ScenarioDetails(_controller.ScenarioDetails) }, sd => sd.ExerciseScope = value);
			}
		}


		private void rebuildViews()
		{
			// All existing views are disposed before the maps are cleared, so none is lost without
			// disposal.
			foreach (var objectiveView in _objectiveViews.Values)
			{
				objectiveView.Dispose();
			}

			foreach (var capabilityView in _capabilityViews.Values)
			{
				capabilityView.Dispose();
			}
			
			_objectiveViews.Clear();
			_capabilityViews.Clear();

			foreach (ScenarioObjectiveV1 objective in _controller.GetObjectives())
			{
				var objectiveView = _lifetimeScope.Resolve<ScenarioObjectiveV1ViewModel>(
					new NamedParameter("objective", objective));
				
				// Capability views are built from the controller's list for each objective. Their
				// order within each objective follows that list.
				foreach (ScenarioCapabilityV1 capability in _controller.GetCapabilitiesForObjective(objective.Guid))
				{
					var capabilityView = _lifetimeScope.Resolve<ScenarioCapabilityV1ViewModel>(
						new NamedParameter("capability", capability));
				
					objectiveView.CapabilityViews.Add(capabilityView);
					_capabilityViews[capability.Guid] = capabilityView;
				}

				_objectiveViews[objective.Guid] = objectiveView;
			}

			RaisePropertyChanged("TopLevelViews");
			// TopLevelViews is raised first, so bindings see the new list before the GUI refresh
			// is requested.
			this.NotifyRefreshGUIRequired();
		}

		public bool CanMoveCapabilityToObjective(Guid capabilityId, Guid objectiveId)
		{
			ScenarioCapabilityV1 capability = _controller.GetCapability(capabilityId);
			// The move is refused if the capability is unknown or already belongs to the target
			// objective.
			return capability != null && capability.ObjectiveId != objectiveId;
		}

		public void MoveCapabilityToObjective(Guid capabilityId, Guid objectiveId)
		{
			ScenarioCapabilityV1 capability = _controller.GetCapability(capabilityId);
			// Only ObjectiveId changes. The view moves when the change returns through
			// handleCapabilityChanged.
			this.RequestChangeItems<ScenarioCapabilityV1>(new ScenarioCapabilityV1[] { capability },
				cap => cap.ObjectiveId = objectiveId);
		}

		public ScenarioObjectiveV1ViewModel GetObjectiveViewModel(Guid objectiveId)
		{
			// A missing Guid gives null instead of throwing.
			return _objectiveViews.ContainsKey(objectiveId) ? _objectiveViews[objectiveId] : null;
		}

		public ScenarioCapabilityV1ViewModel GetCapabilityViewModel(Guid capabilityId)
		{
			return _capabilityViews.ContainsKey(capabilityId) ? _capabilityViews[capabilityId] : null;
		}
	}
}

/*
 * Backs the review view of one scenario objective, reading its number, capabilities and ratings
 * through the shared review controller. Expanded state is kept in the controller, keyed by the
 * objective's Guid. Change notifications are re-raised when the view configuration changes or when
 * a capability belonging to this objective changes. The remaining-task values are recomputed on
 * every read, so the view refreshes only through those notifications.
 */
using System.Collections.ObjectModel;
using System.Linq;

using Autofac;

using R3.Avalanche.Client.Framework;
using R3.Avalanche.Client.Common;

namespace R3.Avalanche.Client.Modules.ObjectivesV1
{
	public class ScenarioObjectiveV1ReviewEditorViewModel : ExtensionEditorViewModelBase
	{
		public ScenarioObjectiveV1ReviewEditorViewModel(ILifetimeScope lifetimeScope, ObjectivesV1ReviewController controller, ScenarioObjectiveV1 objective)
			: base(lifetimeScope)
		{
			_controller = controller;
			_objective = objective;
			_capabilityViews = new ObservableCollection<ScenarioCapabilityV1ReviewEditorViewModel>();
		}

		protected override void handleItemsChanged(System.Collections.Generic.IEnumerable<Types.IGuiEditableItem> changedItems)
		{
			// Only capabilities whose ObjectiveId matches this objective trigger a refresh.
			// Editing a capability of another objective raises nothing here.
			if (changedItems.OfType<ScenarioCapabilityV1>().ToList().Any(c => c.ObjectiveId == _objective.Guid))
				RaisePropertyChanged("TasksRemaining", "HasRemainingTasks");
		}

		/// <summary>
		/// The derived properties query the controller on each access, so there is no cached state
		/// to reload.
		/// </summary>
		protected override void refreshFromDocument()
		{
		}

		public bool IsViewExpanded
		{
			// Reads false when there is no objective. The setter passes itself, the item type and
			// the Guid so the controller can store the expansion for each item.
			get { return _objective != null && _controller.IsItemViewExpanded(_objective.Guid); }
			set
			{
				if (_objective != null)
					_controller.SetItemViewExpanded(this, typeof(ScenarioObjectiveV1), _objective.Guid, value);
			}
		}
		protected override void handleViewConfigurationChanged()
		{
			RaisePropertyChanged("IsViewExpanded");
		}

		public ObservableCollection<ScenarioCapabilityV1ReviewEditorViewModel> CapabilityViews { get { return _capabilityViews; } }
		public ScenarioObjectiveV1 Objective { get { return _objective; } }
		public string Description { get { return _objective.Description; } }
		public int ObjectiveNumber { get { return _controller.GetObjectiveNumber(_objective.Guid); } }
		/// <summary>
		/// Counts the capabilities that have no rating. For example, three capabilities with one
		/// rated give 2.
		/// </summary>
		public int TasksRemaining { get { return _controller.GetCapabilitiesForObjective(_objective.Guid).Count(isNotYetEvaluated); } }
		public bool HasRemainingTasks { get { return _controller.GetCapabilitiesForObjective(_objective.Guid).Any(isNotYetEvaluated); } }

		/// <summary>
		/// A capability is pending when the controller returns a null rating for its Guid.
		/// </summary>
		private bool isNotYetEvaluated(ScenarioCapabilityV1 capability)
		{
			return _controller.GetRatingForCapability(capability.Guid) == null;
		}

		private readonly ObjectivesV1ReviewController _controller;
		private readonly ScenarioObjectiveV1 _objective;
		private readonly ObservableCollection<ScenarioCapabilityV1ReviewEditorViewModel> _capabilityViews;
		private bool _isViewExpanded;
	}
}

/*
 * Edits one improvement observation, wrapped in an AssessmentImprovementV1TimelineItemViewModel.
 * Each editable property reads from the wrapped improvement, and its setter submits the new value
 * through ExtensionUtils.RequestChangeItems instead of writing it. The wrapped improvement is
 * replaced in two cases: a changed item with the same Guid arrives in handleItemsChanged, or
 * refreshFromDocument fetches it again from the controller. Each replacement raises change
 * notifications for all six fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autofac;
using R3.Avalanche.Client.Extensibility;
using R3.Avalanche.Client.Modules.ObjectivesV1;
using R3.Avalanche.Framework;
using R3.Avalanche.Types;

namespace R3.Avalanche.Client.Framework {
    public class AssessmentImprovementV1EditorViewModel : AssessmentCapabilityObservationEditorViewModelBase {
        /// <summary>
        /// Must be set through Improvement before any change event or refresh arrives, since both
        /// read its Improvement.Guid.
        /// </summary>
        private AssessmentImprovementV1TimelineItemViewModel _improvement;

        public AssessmentImprovementV1EditorViewModel(ILifetimeScope lifetimeScope, IExerciseFramework exerciseFramework, ObjectivesV1ReviewController controller, IScenarioContext scenarioContext, ISessionReviewContext sessionReviewContext) : base(lifetimeScope, exerciseFramework, controller, scenarioContext, sessionReviewContext) {
        }

        protected override void handleItemsChanged(System.Collections.Generic.IEnumerable<IGuiEditableItem> changedItems) {
            // Only a changed item whose Guid matches the edited improvement is taken; changes to
            // other improvements are ignored.
            var changedImprovement = changedItems.OfType<AssessmentImprovementV1>().ToList().FirstOrDefault(i => i.Guid == _improvement.Improvement.Guid);
            if (changedImprovement != null) {
                _improvement.Improvement = changedImprovement;
                invalidateProperties();
            }
        }

        protected override void refreshFromDocument() {
            var improvement = _controller.GetImprovement(_improvement.Improvement.Guid);
            // A null result leaves the current data in place and raises no notifications.
            if (improvement != null) {
                _improvement.Improvement = improvement;
                invalidateProperties();
            }
        }

        public AssessmentImprovementV1TimelineItemViewModel Improvement {
            get { return _improvement; }
            set {
                _improvement = value;
                invalidateProperties();
            }
        }

        private void invalidateProperties() {
            // These names must match the property names below exactly; a property missing from
            // this list would not update in the view when the improvement is replaced.
            RaisePropertyChanged("CapabilityId", "Reference", "Analysis", "ObservationStatement", "AppliesToLogin", "ObservationTime");
        }

        public ObservableCollection<ScenarioCapabilityV1> KnownCapabilities { get { return _knownCapabilities; } }

        public IEnumerable<string> AvailableCapabilityLevels { get { return _controller.AvailableCapabilityLevels; } }

        public Guid CapabilityId {
            get { return _improvement.Improvement.CapabilityId; }
            // Nothing is assigned locally: the new value reaches the getter only when an updated
            // improvement with this Guid is handed back through handleItemsChanged or
            // refreshFromDocument.
            set { ExtensionUtils.RequestChangeItems(this, new[] { _improvement.Improvement }, s => s.CapabilityId = value); }
        }

        public string ObservationStatement {
            get { return _improvement.Improvement.ObservationStatement; }
            set { ExtensionUtils.RequestChangeItems(this, new[] { _improvement.Improvement }, s => s.ObservationStatement = value); }
        }

        public string Reference {
            get { return _improvement.Improvement.Reference; }
            set { ExtensionUtils.RequestChangeItems(this, new[] { _improvement.Improvement }, s => s.Reference = value); }
        }

        public string Analysis {
            get { return _improvement.Improvement.Analysis; }
            set { ExtensionUtils.RequestChangeItems(this, new[] { _improvement.Improvement }, s => s.Analysis = value); }
        }

        public string AppliesToLogin {
            get { return _improvement.Improvement.AppliesToLogin; }
            set { ExtensionUtils.RequestChangeItems(this, new[] { _improvement.Improvement }, s => s.AppliesToLogin = value); }
        }

        public TimeSpan ObservationTime {
            get { return _improvement.Improvement.ObservationTime; }
            set { ExtensionUtils.RequestChangeItems(this, new[] { _improvement.Improvement }, s => s.ObservationTime = value); }
        }

        public IEnumerable<AssessableEntity> AssessableEntities {
            get { return _sessionReviewContext.AssessableEntities; }
        }

        /// <summary>
        /// Read from the controller on every access and not listed in invalidateProperties, so it
        /// is not announced again when the improvement changes.
        /// </summary>
        public bool IsAdvancedAssessmentEnabled {
            get { return _controller.IsAdvancedAssessmentEnabled; }
        }
    }
}

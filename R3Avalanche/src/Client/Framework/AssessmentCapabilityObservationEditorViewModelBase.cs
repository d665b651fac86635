/*
 * Base for editors of observations linked to a capability. It keeps the injected exercise
 * framework, review controller, scenario context and session context for subclasses. It also keeps
 * a bindable list of the scenario's capabilities, read from the scenario's ObjectivesV1 custom
 * data. The constructor fills that list once, and handleDocumentReady refills it whenever the base
 * class signals readiness.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Autofac;
using Microsoft.Practices.Prism;
using R3.Avalanche.Client.Extensibility;
using R3.Avalanche.Client.Modules.ObjectivesV1;
using R3.Avalanche.Framework;
using R3.Avalanche.Types;
using R3.Avalanche.Client.Common;

namespace R3.Avalanche.Client.Framework {
    public abstract class AssessmentCapabilityObservationEditorViewModelBase : ExtensionEditorViewModelBase {
        protected readonly IExerciseFramework _exerciseFramework;
        protected readonly ObjectivesV1ReviewController _controller;
        protected readonly IScenarioContext _scenarioContext;
        protected readonly ISessionReviewContext _sessionReviewContext;
        /// <summary>
        /// Created once and refilled in place, so bindings to KnownCapabilities keep seeing the
        /// same collection instance.
        /// </summary>
        protected readonly ObservableCollection<ScenarioCapabilityV1> _knownCapabilities;

        protected AssessmentCapabilityObservationEditorViewModelBase(ILifetimeScope lifetimeScope, IExerciseFramework exerciseFramework, ObjectivesV1ReviewController controller, IScenarioContext scenarioContext, ISessionReviewContext sessionReviewContext) : base(lifetimeScope) {
            _exerciseFramework = exerciseFramework;
            _controller = controller;
            _scenarioContext = scenarioContext;
            _sessionReviewContext = sessionReviewContext;
            _knownCapabilities = new ObservableCollection<ScenarioCapabilityV1>();
            
            handleDocumentReady(); // The document may have already been loaded, so simulate the ready event.
        }

        protected override void handleDocumentReady() {
            var scenarioData = _scenarioContext.Details.CustomData.GetCustomData<ObjectivesV1ScenarioData>();
            // If the scenario has no ObjectivesV1 data, the previous list is kept rather than
            // emptied.
            if (scenarioData != null) {
                _knownCapabilities.Clear();
                _knownCapabilities.AddRange(scenarioData.Capabilities);
            }            
        }

        public ObservableCollection<ScenarioCapabilityV1> KnownCapabilities {
            get { return _knownCapabilities; }
        }

        public IEnumerable<string> AvailableCapabilityLevels {
            // Read from the controller on every access; nothing is cached here.
            get { return _controller.AvailableCapabilityLevels; }
        }

        public string CapabilityTerm {
            // Gives the exercise's display wording for the term "Capability".
            get { return _exerciseFramework.GetTerminologySubstitution("Capability"); }
        }
    }
}

/*
 * Presents one objective for editing and lets the user add capabilities to it, either blank or
 * from preset texts supplied by the exercise framework. It reads from the held ScenarioObjectiveV1
 * and the design controller, and sends add, change and delete requests through ExtensionUtils. The
 * held objective is swapped when a change for its Guid arrives or the document refreshes. After
 * either, the Description and ObjectiveNumber notices are raised.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using R3.Avalanche.Client.Extensibility;
using R3.Avalanche.Client.Framework;
using R3.Avalanche.Controls;
using R3.Avalanche.Framework;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using Autofac;
using R3.Avalanche.Client.Common;


namespace R3.Avalanche.Client.Modules.ObjectivesV1
{
    public class ScenarioObjectiveV1ViewModel : ExtensionEditorViewModelBase
    {
        private readonly ObjectivesV1DesignController _controller;
        private readonly RelayCommand _addCapabilityCommand;
        private readonly RelayCommand _deleteCommand;
        /// <summary>
        /// Created empty here and exposed as CapabilityViews; being readonly, the same collection
        /// instance is used for the view model's whole lifetime.
        /// </summary>
        private readonly ObservableCollection<ScenarioCapabilityV1ViewModel> _capabilityViews;
        private ScenarioObjectiveV1 _objective;
        private IExerciseFramework _exerciseFramework;

        public ScenarioObjectiveV1ViewModel(ILifetimeScope lifetimeScope, IExerciseFramework exerciseFramework, ObjectivesV1DesignController controller, ScenarioObjectiveV1 objective) : base(lifetimeScope)
        {
            _exerciseFramework = exerciseFramework;
            _controller = controller;
            _objective = objective;
            _addCapabilityCommand = new RelayCommand(addCapability_Execute);
            _deleteCommand = new RelayCommand(deleteCommand_Execute);
            _capabilityViews = new ObservableCollection<ScenarioCapabilityV1ViewModel>();
        }

        protected override void handleItemsChanged(IEnumerable<IGuiEditableItem> changedItems)
        {
            var objectives = changedItems.OfType<ScenarioObjectiveV1>().ToList();
            // A change carrying this objective's Guid swaps in the new instance. ObjectiveNumber
            // is raised for every change, because adding or deleting other objectives shifts
            // positions.
            if (objectives.Any(o => o.Guid == _objective.Guid)) {
                _objective = objectives.First(o => o.Guid == _objective.Guid);
                invalidateOwnProperties();
            }
            invalidateRelativeProperties();
        }

        public bool IsCapabilityFeatureEnabled {
            get {
                // Passes on the controller's framework-id check, so capability features are shown
                // only for the three listed frameworks.
                return _controller.IsCapabilityFeatureEnabled;
            }
        }

        private void invalidateRelativeProperties()
        {
            RaisePropertyChanged(
                new[] {
                    "ObjectiveNumber",
                }
                );
        }

        private void invalidateOwnProperties()
        {
            RaisePropertyChanged(
                new[] {
                    "Description",
                }
                );
        }

        protected override void refreshFromDocument()
        {
            // A null result, as for an objective no longer in the controller's list, is stored and
            // ends the refresh without notices.
            _objective = _controller.GetObjective(_objective.Guid);
            if (_objective == null) {
                return;
            }
            invalidateOwnProperties();
            invalidateRelativeProperties();
        }

        #region Commands

        private void addCapability_Execute()
        {
            ExtensionUtils.RequestAddItems(this,
                                           new[] {
                                               new ScenarioCapabilityV1() {
                                                   // The new capability is tied to this objective only
                                                   // through ObjectiveId. Appended by the controller's
                                                   // add handler, it comes last among this objective's
                                                   // capabilities and so gets the highest number within
                                                   // it.
                                                   ObjectiveId = _objective.Guid,
                                               }
                                           });
        }


        private void deleteCommand_Execute()
        {
            ExtensionUtils.RequestDeleteItems(this, new[] {
                _objective
            });
        }


        #endregion

        #region Commands

        public string CapabilitiesTerm {
            get {
                // The label text comes from the framework's terminology substitution for
                // "Capabilities".
                return _exerciseFramework.GetTerminologySubstitution("Capabilities");
            }
        }

        public ObservableCollection<ScenarioCapabilityV1ViewModel> CapabilityViews {
            get { return _capabilityViews; }
        }

        public RelayCommand AddCapabilityCommand {
            get { return _addCapabilityCommand; }
        }

        public RelayCommand DeleteCommand {
            get { return _deleteCommand; }
        }

        #endregion

        #region Public Properties

        public ScenarioObjectiveV1 Objective {
            get { return _objective; }
        }

        public string Description {
            get { return _objective.Description; }
            set {
                ExtensionUtils.RequestChangeItems(this, new[] {
                    _objective
                }, s => s.Description = value);
            }
        }

        public int ObjectiveNumber {
            get {
                // One-based position in the controller's objective list, or 0 when the objective
                // is not found.
                return _controller.GetObjectiveNumber(_objective.Guid);
            }
        }

        public List<PresetTextGroupViewModel> PresetCapabilityCategories
        {
            // Builds a new list on every get, passing addCapabilityPreset, which adds a capability
            // with the given text under this objective.
            get { return _exerciseFramework.CreatePresetCapabilitiesList(addCapabilityPreset); }
        }

        public bool HasPresetCapabilities {
            get {
                // Builds the preset list again only to test it; a null or empty result gives
                // false.
                var categories = _exerciseFramework.CreatePresetCapabilitiesList(addCapabilityPreset);
                return categories != null && categories.Any();
            }
        }

        private void addCapabilityPreset(string presetText)
        {
            // The preset text becomes the new capability's Description, and ObjectiveId ties it to
            // this objective.
            ExtensionUtils.RequestAddItems(this, new[] {
                new ScenarioCapabilityV1() { ObjectiveId = _objective.Guid, Description = presetText,},
            });
        }

        #endregion
    }
}

/*
 * Presents one capability for editing. Values are read from the held ScenarioCapabilityV1 and from
 * the design controller's numbering. Edits and deletion are passed to ExtensionUtils as requests
 * instead of changing the object here. When changes arrive or the document refreshes, the held
 * capability is replaced and property change notices are raised so bindings read again.
 */
using System;
using System.Collections.Generic;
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
    public class ScenarioCapabilityV1ViewModel : ExtensionEditorViewModelBase
    {
        private readonly ObjectivesV1DesignController _controller;
        /// <summary>
        /// Replaced when a change for the same Guid arrives or the document refreshes, so it can be
        /// a different instance from the one given to the constructor.
        /// </summary>
        private ScenarioCapabilityV1 _capability;
        private readonly RelayCommand _deleteCommand;
        private IExerciseFramework _exerciseFramework;

        public ScenarioCapabilityV1ViewModel(ILifetimeScope lifetimeScope, IExerciseFramework exerciseFramework, ObjectivesV1DesignController controller, ScenarioCapabilityV1 capability) : base(lifetimeScope)
        {
            _exerciseFramework = exerciseFramework;
            _controller = controller;
            _capability = capability;
            _deleteCommand = new RelayCommand(deleteCommand_Execute);
        }

        protected override void handleItemsChanged(IEnumerable<IGuiEditableItem> changedItems)
        {
            var capabilties = changedItems.OfType<ScenarioCapabilityV1>().ToList();
            // Only a changed item with this capability's Guid replaces the held one and raises
            // Description. The numbering properties are raised for any change, because adding or
            // removing other items can shift list positions.
            if (capabilties.Any(c => c.Guid == _capability.Guid)) {
                _capability = capabilties.First(c => c.Guid == _capability.Guid);
                invalidateOwnProperties();
            }

            invalidateRelativeProperties();
        }

        private void invalidateRelativeProperties()
        {
            RaisePropertyChanged(
                new[] {
                    "CapabilityNumber",
                    "NumberText",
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
            if (_controller == null || _capability == null) {
                Devel.DebuggerBreak();
                // With no controller or capability there is nothing to look up, so the refresh
                // ends after Devel.DebuggerBreak.
                return;
            }
            _capability = _controller.GetCapability(_capability.Guid);
            // The lookup result is kept even when null, as for a capability no longer in the
            // controller's list; then no notices are raised.
            if (_capability == null) {
                return;
            }
            invalidateOwnProperties();
            invalidateRelativeProperties();
        }

        #region Commands


        private void deleteCommand_Execute()
        {
            // Nothing is removed here; the held capability is passed to RequestDeleteItems with
            // this view model as sender.
            ExtensionUtils.RequestDeleteItems(this, new[] {
                _capability
            });
        }


        #endregion

        #region Commands

        public RelayCommand DeleteCommand {
            get { return _deleteCommand; }
        }

        #endregion

        #region Public Properties

        public string CapabilityTerm {
            get {
                return _exerciseFramework.GetTerminologySubstitution("Capability");
            }
        }

        public string Description {
            get { return _capability.Description; }
            set {
                // The setter assigns nothing itself. It hands RequestChangeItems an action that
                // sets Description, while the getter keeps reading _capability, which
                // handleItemsChanged replaces when a change for this Guid arrives.
                ExtensionUtils.RequestChangeItems(this, new[] {
                    _capability
                }, c => c.Description = value);
            }
        }

        public string CapabilityLevel {
            get { return _capability.CapabilityLevel; }
            set {
                // Uses the same request path as Description, but CapabilityLevel is not among the
                // names raised in invalidateOwnProperties.
                ExtensionUtils.RequestChangeItems(this, new[] {
                    _capability
                }, c => c.CapabilityLevel = value);
            }
        }

        public int CapabilityNumber {
            get { return _controller.GetCapabilityNumberWithinObjective(_capability.Guid, _capability.ObjectiveId); }
        }

        public ScenarioCapabilityV1 Capability {
            get { return _capability; }
        }

        /// <summary>
        /// Joins the objective's one-based number with the capability's number within it, e.g.
        /// second objective, third capability gives "2.3"; either part is 0 when not found.
        /// </summary>
        public string NumberText {
            get { return
                _controller.GetObjectiveNumber(_capability.ObjectiveId)
                + "." + CapabilityNumber; }
            }

        #endregion
    }
}

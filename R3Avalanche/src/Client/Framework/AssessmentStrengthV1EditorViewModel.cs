/*
 * Edits one assessment strength held inside a timeline item and exposes its capability, level,
 * statement, login and observation time as bindable properties. It also offers lookup lists for
 * the editor: known capabilities, capability levels and assessable entities. Getters read the
 * wrapped strength directly, while setters pass a change lambda to
 * ExtensionUtils.RequestChangeItems and never assign. handleItemsChanged and refreshFromDocument
 * replace the wrapped strength with the one that shares its Guid and then announce the five edited
 * properties again, so the displayed values follow the latest copy. Strength must be set before
 * bindings read or either override runs, because each goes through _strength.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Autofac;
using GalaSoft.MvvmLight;
using R3.Avalanche.Client.Extensibility;
using R3.Avalanche.Client.Modules.ObjectivesV1;
using R3.Avalanche.Framework;
using R3.Avalanche.Types;
using AssessableEntity = R3.Avalanche.Types.AssessableEntity;

namespace R3.Avalanche.Client.Framework
{
    public class AssessmentStrengthV1EditorViewModel : AssessmentCapabilityObservationEditorViewModelBase
    {
		#region Fields

        private AssessmentStrengthV1TimelineItemViewModel _strength;

        #endregion

        #region Constructors

        public AssessmentStrengthV1EditorViewModel(ILifetimeScope lifetimeScope, IExerciseFramework exerciseFramework, ObjectivesV1ReviewController controller, IScenarioContext scenarioContext, ISessionReviewContext sessionReviewContext)
            : base(lifetimeScope, exerciseFramework, controller, scenarioContext, sessionReviewContext)
        {
        }

        #endregion

        #region Overrides of AssessmentCapabilityObservationEditorViewModelBase

        protected override void handleItemsChanged(IEnumerable<IGuiEditableItem> changedItems)
        {
            // A changed strength is recognised by Guid, not by reference. The first match wins,
            // and a batch that does not contain this strength is ignored.
            AssessmentStrengthV1 strength = changedItems.OfType<AssessmentStrengthV1>().ToList().FirstOrDefault(s => s.Guid == _strength.Strength.Guid);

            if (strength != null)
            {
                _strength.Strength = strength;
                invalidateProperties();
            }
        }

        protected override void refreshFromDocument()
        {
            // The current strength is fetched from the controller by Guid. If the result is null,
            // the old strength stays and no notification is raised.
            AssessmentStrengthV1 strength = _controller.GetStrength(_strength.Strength.Guid);

            if (strength != null)
            {
                _strength.Strength = strength;
                invalidateProperties();
            }
        }

        #endregion
        #region API Properties

        public AssessmentStrengthV1TimelineItemViewModel Strength
        {
            get { return _strength; }
            set
            {
                // Swapping the timeline item changes what all five edited getters return, so they
                // are refreshed immediately.
                _strength = value;
                invalidateProperties();
            }
        }

        #endregion

        #region Private Methods

        private void invalidateProperties()
        {
            // Names the five properties read from the strength. The lookup lists and
            // IsAdvancedAssessmentEnabled are not refreshed here.
            RaisePropertyChanged("CapabilityId", "CapabilityLevel", "ObservationStatement", "AppliesToLogin", "ObservationTime");
        }

        #endregion

        #region Bindable Properties

        /// <summary>
        /// Exposes the inherited collection as it is. Because it is observable, items added or
        /// removed reach the binding without any notification from this class.
        /// </summary>
        public ObservableCollection<ScenarioCapabilityV1> KnownCapabilities
        {
            get { return _knownCapabilities; }
        }

        public IEnumerable<String> AvailableCapabilityLevels
        {
            // Read from the controller on every get. This class never raises a change notification
            // for it.
            get { return _controller.AvailableCapabilityLevels; }
        }

        public Guid CapabilityId
        {
            get { return _strength.Strength.CapabilityId; }
            set
            {
                // Like every setter here, the value is not stored. The getter shows a change only
                // after handleItemsChanged or refreshFromDocument swaps in a new strength.
                ExtensionUtils.RequestChangeItems(this, new[] { _strength.Strength }, s => s.CapabilityId = value);
            }
        }

        public String CapabilityLevel
        {
            get { return _strength.Strength.CapabilityLevel; }
            set
            {
                // AvailableCapabilityLevels supplies the choices for this value, but the setter
                // forwards any string without checking it against that list.
                ExtensionUtils.RequestChangeItems(this, new[] { _strength.Strength }, s => s.CapabilityLevel = value);
            }
        }

        public String ObservationStatement
        {
            get { return _strength.Strength.ObservationStatement; }
            set
            {
                ExtensionUtils.RequestChangeItems(this, new[] { _strength.Strength }, s => s.ObservationStatement = value);
            }
        }

        public String AppliesToLogin
        {
            get { return _strength.Strength.AppliesToLogin; }
            set
            {
                ExtensionUtils.RequestChangeItems(this, new[] { _strength.Strength }, s => s.AppliesToLogin = value);
            }
        }

        public TimeSpan ObservationTime
        {
            get { return _strength.Strength.ObservationTime; }
            set
            {
                ExtensionUtils.RequestChangeItems(this, new[] { _strength.Strength }, s => s.ObservationTime = value);
            }
        }

        public IEnumerable<AssessableEntity> AssessableEntities
        {
            get { return _sessionReviewContext.AssessableEntities; }
        }

        public Boolean IsAdvancedAssessmentEnabled
        {
            get { return _controller.IsAdvancedAssessmentEnabled; }
        }

        #endregion
    }
}

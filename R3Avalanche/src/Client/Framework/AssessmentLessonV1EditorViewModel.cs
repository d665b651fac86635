/*
 * Edits one assessment lesson held inside a timeline item and exposes its capability, description,
 * login and observation time as bindable properties. Getters read straight from the wrapped
 * lesson. Setters do not assign the value; they hand ExtensionUtils.RequestChangeItems a lambda
 * that applies it. When edited items arrive through handleItemsChanged, or the document is read
 * again through refreshFromDocument, the lesson with the same Guid replaces the wrapped one and
 * the bindable properties are announced again. Lesson must be assigned before any of these run,
 * because each one dereferences _lesson.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Autofac;
using GalaSoft.MvvmLight;
using R3.Avalanche.Client.Extensibility;
using R3.Avalanche.Client.Modules.ObjectivesV1;
using R3.Avalanche.Framework;
using R3.Avalanche.Types;
using AssessableEntity = R3.Avalanche.Types.AssessableEntity;

namespace R3.Avalanche.Client.Framework
{
    public class AssessmentLessonV1EditorViewModel : AssessmentCapabilityObservationEditorViewModelBase
    {
        #region Fields

        private AssessmentLessonV1TimelineItemViewModel _lesson;

        #endregion

		#region Constructors

        public AssessmentLessonV1EditorViewModel(ILifetimeScope lifetimeScope, IExerciseFramework exerciseFramework, ObjectivesV1ReviewController controller, IScenarioContext scenarioContext, ISessionReviewContext sessionReviewContext)
            : base(lifetimeScope, exerciseFramework, controller, scenarioContext, sessionReviewContext)
        {
        }

        #endregion

        #region Overrides of AssessmentCapabilityObservationEditorViewModelBase

        protected override void handleItemsChanged(IEnumerable<IGuiEditableItem> changedItems)
        {
            // The lesson is matched by Guid rather than by reference, since the changed item can
            // be a different object from the one held. If several items match, the first one wins;
            // if none match, the current lesson stays.
            AssessmentLessonV1 lesson = changedItems.OfType<AssessmentLessonV1>().ToList().FirstOrDefault(i => i.Guid == _lesson.Lesson.Guid);

            if (lesson != null)
            {
                _lesson.Lesson = lesson;
                invalidateProperties();
            }
        }

        protected override void refreshFromDocument()
        {
            // The lesson is looked up again by its Guid. A null result leaves the held lesson and
            // the bindings unchanged.
            AssessmentLessonV1 lesson = _controller.GetLesson(_lesson.Lesson.Guid);

            if (lesson != null)
            {
                _lesson.Lesson = lesson;
                invalidateProperties();
            }
        }

        #endregion

        #region API Properties

        public AssessmentLessonV1TimelineItemViewModel Lesson
        {
            get { return _lesson; }
            set
            {
                // Replacing the timeline item changes what every bindable getter reads, so the
                // change is announced straight away.
                _lesson = value;
                invalidateProperties();
            }
        }

        #endregion

        #region Private Methods

        private void invalidateProperties()
        {
            // Only the four properties read from the lesson are named. AssessableEntities and
            // IsAdvancedAssessmentEnabled are not announced again when the lesson changes.
            RaisePropertyChanged("CapabilityId", "Description", "AppliesToLogin", "ObservationTime");
        }

        #endregion

        #region Bindable Properties

        public Guid CapabilityId
        {
            get { return _lesson.Lesson.CapabilityId; }
            // The setter only passes a change lambda for the lesson to RequestChangeItems. Nothing
            // here stores the value or raises a notification. In this class the getter shows a new
            // value only after handleItemsChanged or refreshFromDocument swaps in a lesson and
            // calls invalidateProperties.
            set { ExtensionUtils.RequestChangeItems(this, new[] { _lesson.Lesson }, s => s.CapabilityId = value); }
        }

        public string Description
        {
            get { return _lesson.Lesson.Description; }
            set { ExtensionUtils.RequestChangeItems(this, new[] { _lesson.Lesson }, s => s.Description = value); }
        }

        public string AppliesToLogin
        {
            get { return _lesson.Lesson.AppliesToLogin; }
            set { ExtensionUtils.RequestChangeItems(this, new[] { _lesson.Lesson }, s => s.AppliesToLogin = value); }
        }

        public TimeSpan ObservationTime
        {
            get { return _lesson.Lesson.ObservationTime; }
            set { ExtensionUtils.RequestChangeItems(this, new[] { _lesson.Lesson }, s => s.ObservationTime = value); }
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

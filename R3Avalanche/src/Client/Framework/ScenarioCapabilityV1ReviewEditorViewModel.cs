/*
 * View model for reviewing one scenario capability, exposing its description, numbering, rating
 * and counts of strengths, improvements, lessons and corrective actions. Nearly every value is
 * read on demand from the shared review controller, and writes to the rating and expanded state go
 * back through the controller with this view model as the source. The three add commands build a
 * new observation, stamp it with the session's preferred time and recipient, and request its
 * addition through ExtensionUtils. When items change, the view model keeps only those tied to its
 * capability and raises PropertyChanged just for the properties they affect.
 */
using Autofac;
using R3.Avalanche.Client.Extensibility;
using R3.Avalanche.Controls;
using R3.Avalanche.Framework;
using R3.Avalanche.Types;
using System.Collections.ObjectModel;
using System.Linq;
using R3.Avalanche.Client.Common;

namespace R3.Avalanche.Client.Framework
{
    public class ScenarioCapabilityV1ReviewEditorViewModel
        : ExtensionEditorViewModelBase
    {
        /// <summary>
        /// Protected so the unlinked-items subclass can query the controller directly.
        /// </summary>
        protected readonly IExerciseFramework _exerciseFramework;
        protected readonly Modules.ObjectivesV1.ObjectivesV1ReviewController _controller;
        /// <summary>
        /// Several members dereference this without a null check, while IsViewExpanded does check
        /// for null.
        /// </summary>
        private readonly ScenarioCapabilityV1 _capability;
        private readonly RelayCommand<ScenarioCapabilityV1ReviewEditorViewModel> _addStrengthCommand;
        private readonly RelayCommand<ScenarioCapabilityV1ReviewEditorViewModel> _addImprovementCommand;
        private readonly RelayCommand<ScenarioCapabilityV1ReviewEditorViewModel> _addLessonCommand;
        private readonly ObservableCollection<AssessmentStrengthV1InlineEditorViewModel> _strengthViews;
        private readonly ObservableCollection<AssessmentImprovementV1InlineEditorViewModel> _improvementViews;
        private readonly ObservableCollection<AssessmentLessonV1InlineEditorViewModel> _lessonViews;
        private bool _isViewExpanded;

        public ScenarioCapabilityV1ReviewEditorViewModel(ILifetimeScope lifetimeScope,
                                                         IExerciseFramework exerciseFramework,
                                                         Modules.ObjectivesV1.ObjectivesV1ReviewController controller,
                                                         ScenarioCapabilityV1 capability)
            : base(lifetimeScope)
        {
            _exerciseFramework = exerciseFramework;
            _controller = controller;
            _capability = capability;
            // Each command's parameter is a capability view model, and the execute methods take
            // the capability id from that parameter, not from this instance.
            _addStrengthCommand = new RelayCommand<ScenarioCapabilityV1ReviewEditorViewModel>(addStrength_Execute);
            _addImprovementCommand = new RelayCommand<ScenarioCapabilityV1ReviewEditorViewModel>(addImprovement_Execute);
            _addLessonCommand = new RelayCommand<ScenarioCapabilityV1ReviewEditorViewModel>(addLesson_Execute);
            _strengthViews = new ObservableCollection<AssessmentStrengthV1InlineEditorViewModel>();
            _improvementViews = new ObservableCollection<AssessmentImprovementV1InlineEditorViewModel>();
            _lessonViews = new ObservableCollection<AssessmentLessonV1InlineEditorViewModel>();
        }

        public bool IsObjectiveDefault
        {
            get
            {
                // Exact, case-sensitive comparison of the tag with "objectivedefault".
                return _capability.Tag == "objectivedefault";
            }
        }

        public bool IsViewExpanded
        {
            // The expanded state lives in the controller, keyed by the capability Guid, not in
            // this instance; with no capability it reads false.
            get { return _capability != null && _controller.IsItemViewExpanded(_capability.Guid); }
            set
            {
                if (_capability != null)
                {
                    // With no capability the setter does nothing; it raises no PropertyChanged
                    // itself, since IsViewExpanded is announced from
                    // handleViewConfigurationChanged.
                    _controller.SetItemViewExpanded(this, typeof(ScenarioCapabilityV1), _capability.Guid, value);
                }
            }
        }

        protected override void handleViewConfigurationChanged()
        {
            RaisePropertyChanged("IsViewExpanded");
        }

        /// <summary>
        /// Matches changed items to this capability: capabilities by Guid, and strengths,
        /// improvements and lessons by CapabilityId. Corrective actions are matched indirectly,
        /// through ImprovementId. For example, a changed corrective whose ImprovementId equals one
        /// of myImprovements' Guids raises NumberOfCorrectives and HasCorrectives, while one
        /// pointing at another capability's improvement raises nothing.
        /// </summary>
        protected override void handleItemsChanged(System.Collections.Generic.IEnumerable<IGuiEditableItem> changedItems)
        {
            // Fetched first because a corrective action refers only to an improvement, not to the
            // capability.
            var myImprovements = _controller.GetImprovementsForCapability(_capability.Guid);
            var changedCapabilities = changedItems.OfType<ScenarioCapabilityV1>().ToList();
            var changedStrengths = changedItems.OfType<AssessmentStrengthV1>().ToList();
            var changedImprovements = changedItems.OfType<AssessmentImprovementV1>().ToList();
            var changedLessons = changedItems.OfType<AssessmentLessonV1>().ToList();
            var changedCorrectives = changedItems.OfType<AssessmentCorrectiveActionV1>().ToList();

            var capabilityChanged = changedCapabilities.Any(c => (c.Guid == _capability.Guid));
            var strengthsChanged = changedStrengths.Any(s => (s.CapabilityId == _capability.Guid));
            var improvementsChanged = changedImprovements.Any(i => (i.CapabilityId == _capability.Guid));
            var lessonsChanged = changedLessons.Any(l => (l.CapabilityId == _capability.Guid));
            var correctivesChanged = changedCorrectives.Any(c => myImprovements.Any(i => (i.Guid == c.ImprovementId)));


            if (capabilityChanged)
            {
                // All three derive from the controller's rating, so they are refreshed together.
                RaisePropertyChanged("Rating", "NotYetEvaluated", "RatingMessage");
            }
            if (strengthsChanged)
            {
                RaisePropertyChanged("NumberOfStrengths", "HasStrengths");
            }
            if (improvementsChanged)
            {
                RaisePropertyChanged("NumberOfImprovements", "HasImprovements");
            }
            if (lessonsChanged)
            {
                RaisePropertyChanged("NumberOfLessons", "HasLessons");
            }
            if (correctivesChanged)
            {
                RaisePropertyChanged("NumberOfCorrectives", "HasCorrectives");
            }
        }

        /// <summary>
        /// Left empty because the scalar properties read through the controller on demand, so there
        /// is nothing cached to reload.
        /// </summary>
        protected override void refreshFromDocument() { }

        public RelayCommand<ScenarioCapabilityV1ReviewEditorViewModel> AddStrengthCommand { get { return _addStrengthCommand; } }
        public RelayCommand<ScenarioCapabilityV1ReviewEditorViewModel> AddImprovementCommand { get { return _addImprovementCommand; } }
        public RelayCommand<ScenarioCapabilityV1ReviewEditorViewModel> AddLessonCommand { get { return _addLessonCommand; } }

        public ObservableCollection<AssessmentStrengthV1InlineEditorViewModel> StrengthViews { get { return _strengthViews; } }
        public ObservableCollection<AssessmentImprovementV1InlineEditorViewModel> ImprovementViews { get { return _improvementViews; } }
        public ObservableCollection<AssessmentLessonV1InlineEditorViewModel> LessonViews { get { return _lessonViews; } }

        private void addStrength_Execute(ScenarioCapabilityV1ReviewEditorViewModel capabilityView)
        {
            // The item is only requested through ExtensionUtils here; this view model updates its
            // counts only from handleItemsChanged.
            var newItem = new AssessmentStrengthV1() { CapabilityId = capabilityView.Capability.Guid };
            applyDefaultTimeAndRecipient(newItem);
            ExtensionUtils.RequestAddItems(this, newItem);
        }

        /// <summary>
        /// Shared by all three add commands, so new feedback defaults to the insert time and target
        /// login preferred by the session review context.
        /// </summary>
        private void applyDefaultTimeAndRecipient(ManagedObservationItem observation)
        {
            observation.ObservationTime = _controller.SessionReviewContext.GetPreferredFeedbackInsertTime();
            observation.AppliesToLogin = _controller.SessionReviewContext.GetPreferredFeedbackTargetLogin();
        }

        private void addImprovement_Execute(ScenarioCapabilityV1ReviewEditorViewModel capabilityView)
        {
            var newItem = new AssessmentImprovementV1() { CapabilityId = capabilityView.Capability.Guid };
            applyDefaultTimeAndRecipient(newItem);
            ExtensionUtils.RequestAddItems(this, newItem);
        }

        private void addLesson_Execute(ScenarioCapabilityV1ReviewEditorViewModel capabilityView)
        {
            var newItem = new AssessmentLessonV1() { CapabilityId = capabilityView.Capability.Guid };
            applyDefaultTimeAndRecipient(newItem);
            ExtensionUtils.RequestAddItems(this, newItem);
        }

        public string Description
        {
            get
            {
                return _capability.Description;
            }
        }

        public string Rating
        {
            get
            {
                // Null means not rated; NotYetEvaluated and RatingMessage test the same value.
                return _controller.GetRatingForCapability(_capability.Guid);
            }
            set
            {
                // This view model is passed as the source of the change.
                _controller.SetRatingForCapability(this, _capability.Guid, value);
            }
        }

        public ScenarioCapabilityV1 Capability { get { return _capability; } }

        public int CapabilityNumber
        {
            get
            {
                return _controller.GetCapabilityNumberWithinObjective(_capability.Guid, _capability.ObjectiveId);
            }
        }

        /// <summary>
        /// Joins the objective number and the capability number, so objective 2 and capability 3
        /// give "2.3".
        /// </summary>
        public string NumberText { get { return string.Format("{0}.{1}", _controller.GetObjectiveNumber(_capability.ObjectiveId), CapabilityNumber); } }

        public bool NotYetEvaluated { get { return _controller.GetRatingForCapability(_capability.Guid) == null; } }

        public int NumberOfStrengths { get { return _controller.GetStrengthsForCapability(_capability.Guid).Count; } }

        public int NumberOfImprovements { get { return _controller.GetImprovementsForCapability(_capability.Guid).Count; } }

        public int NumberOfLessons { get { return _controller.GetLessonsForCapability(_capability.Guid).Count; } }

        /// <summary>
        /// Counted for the whole capability through the controller, which fits the indirect
        /// corrective check in handleItemsChanged.
        /// </summary>
        public int NumberOfCorrectives { get { return _controller.GetCorrectiveActionsForCapability(_capability.Guid).Count; } }

        /// <summary>
        /// Each Has property recomputes its count, so every read is another controller query.
        /// </summary>
        public bool HasStrengths { get { return (NumberOfStrengths > 0); } }

        public bool HasImprovements { get { return (NumberOfImprovements > 0); } }

        public bool HasLessons { get { return (NumberOfLessons > 0); } }

        public bool HasCorrectives { get { return (NumberOfCorrectives > 0); } }

        /// <summary>
        /// Falls back to "Not yet rated" whenever the controller returns a null rating.
        /// </summary>
        public string RatingMessage { get { return _controller.GetRatingForCapability(_capability.Guid) ?? "Not yet rated"; } }

        /// <summary>
        /// The options come from static ObjectivesV1AssessmentData and are the same for every
        /// capability.
        /// </summary>
        public System.Collections.Generic.List<string> AvailableRatings { get { return ObjectivesV1AssessmentData.AvailableCapabilityRatingOptions; } }

        /// <summary>
        /// Lets the view show the exercise's substitute term for "Capability".
        /// </summary>
        public string CapabilityTerm { get { return _exerciseFramework.GetTerminologySubstitution("Capability"); } }
    }
}

/*
 * Builds the review tree of an ObjectivesV1 scenario and keeps it in sync. Objective views sit at
 * the top level and hold capability views, which hold strength, improvement and lesson views, with
 * corrective action views nested under improvement views. refreshFromDocument discards the tree
 * and rebuilds it from the controller, while handleItemsChanged patches it one item at a time.
 * Each item view is also indexed by its item's Guid, which is how change events find an existing
 * view to move or remove and how new items find their parent view. Child views are created through
 * the Autofac lifetime scope, with the model passed as a named constructor parameter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autofac;
using R3.Avalanche.Client.Extensibility;
using R3.Avalanche.Client.Modules.ObjectivesV1;
using R3.Avalanche.Types;
using R3.Avalanche.Client.Common;

namespace R3.Avalanche.Client.Framework {
    public class ObjectivesV1ReviewEditorViewModel : ExtensionEditorViewModelBase {
        private readonly ObjectivesV1ReviewController _controller;
        private readonly ObservableCollection<ExtensionEditorViewModelBase> _topLevelViews;
        /// <summary>
        /// Index of capability views by capability Guid, used to find the parent for a new or
        /// re-linked strength, improvement or lesson.
        /// </summary>
        private readonly Dictionary<Guid, ScenarioCapabilityV1ReviewEditorViewModel> _capabilityViews;
        private readonly Dictionary<Guid, AssessmentStrengthV1InlineEditorViewModel> _strengthViews;
        private readonly Dictionary<Guid, AssessmentImprovementV1InlineEditorViewModel> _improvementViews;
        private readonly Dictionary<Guid, AssessmentLessonV1InlineEditorViewModel> _lessonViews;
        private readonly UnlinkedItemsV1ReviewEditorViewModel _unlinkedItemsView;
        /// <summary>
        /// Corrective action views sit under improvement views, not capability views, so their
        /// parent is looked up in _improvementViews.
        /// </summary>
        private readonly Dictionary<Guid, AssessmentCorrectiveActionV1InlineEditorViewModel> _correctiveActionViews;

        public ObjectivesV1ReviewEditorViewModel(ILifetimeScope lifetimeScope, ObjectivesV1ReviewController controller) : base(lifetimeScope) {
            _controller = controller;
            _topLevelViews = new ObservableCollection<ExtensionEditorViewModelBase>();
            _capabilityViews = new Dictionary<Guid, ScenarioCapabilityV1ReviewEditorViewModel>();
            _strengthViews = new Dictionary<Guid, AssessmentStrengthV1InlineEditorViewModel>();
            _improvementViews = new Dictionary<Guid, AssessmentImprovementV1InlineEditorViewModel>();
            _lessonViews = new Dictionary<Guid, AssessmentLessonV1InlineEditorViewModel>();
            _correctiveActionViews = new Dictionary<Guid, AssessmentCorrectiveActionV1InlineEditorViewModel>();
            _unlinkedItemsView = _lifetimeScope.Resolve<UnlinkedItemsV1ReviewEditorViewModel>();
        }

        protected override void handleItemsChanged(IEnumerable<IGuiEditableItem> changedItems) {
            // ToList materialises each filter so that the Any check and the later loop do not run
            // it again.
            var changedStrengths = changedItems.OfType<AssessmentStrengthV1>().ToList();
            var changedImprovements = changedItems.OfType<AssessmentImprovementV1>().ToList();
            var changedLessons = changedItems.OfType<AssessmentLessonV1>().ToList();
            var changedCorrectiveActions = changedItems.OfType<AssessmentCorrectiveActionV1>().ToList();

            if (changedStrengths.Any()) handleStrengthsChanged(changedStrengths);
            if (changedImprovements.Any()) handleImprovementsChanged(changedImprovements);
            if (changedLessons.Any()) handleLessonsChanged(changedLessons);
            // Corrective actions are handled after improvements, so a corrective action can find
            // the view of an improvement added earlier in the same batch.
            if (changedCorrectiveActions.Any()) handleCorrectiveActionsChanged(changedCorrectiveActions);
        }
        

        protected override void refreshFromDocument() {
            // Full rebuild; per-item updates go through handleItemsChanged instead.
            rebuildViews();
        }

        private void handleStrengthsChanged(IEnumerable<AssessmentStrengthV1> changedStrengths) {
            foreach (var changedStrength in changedStrengths) {
                handleStrengthChanged(changedStrength);
            }
        }

        /// <summary>
        /// Three cases decide what a change means. If there is no view yet, the strength is new and
        /// a view is added. If a view exists but the controller no longer knows the strength, it
        /// was deleted and the view is removed. Otherwise the strength may have moved to another
        /// capability, so its view is re-parented.
        /// </summary>
        private void handleStrengthChanged(AssessmentStrengthV1 changedStrength) {
            if (_strengthViews.ContainsKey(changedStrength.Guid) == false) {
                addStrengthView(changedStrength);
                return;
            }

            if (_controller.IsStrengthKnown(changedStrength.Guid) == false) {
                removeStrengthView(changedStrength.Guid);
                return;
            }

            var strengthView = _strengthViews[changedStrength.Guid];
            // The link from a view to its parent is not stored, so parents are found by scanning
            // every capability view; both lookups take the first match.
            var currentCapabilityView = _capabilityViews.Values.FirstOrDefault(cv => cv.StrengthViews.Contains(strengthView));
            var newCapabilityView = _capabilityViews.Values.FirstOrDefault(cv => cv.Capability.Guid == changedStrength.CapabilityId);

            // Example: a strength view under capability A whose CapabilityId is now B is removed
            // from A and added to B. If B has no view, it is only removed from A and stays indexed
            // in _strengthViews, so a later change back to a shown capability re-attaches it.
            if (currentCapabilityView != newCapabilityView) {
                if (currentCapabilityView != null) currentCapabilityView.StrengthViews.Remove(strengthView);
                if (newCapabilityView != null) newCapabilityView.StrengthViews.Add(strengthView);
            }
        }

        private void handleImprovementsChanged(IEnumerable<AssessmentImprovementV1> changedImprovements) {
            foreach (var changedImprovement in changedImprovements) {
                handleImprovementChanged(changedImprovement);
            }
        }

        /// <summary>
        /// Same three-way rule as handleStrengthChanged; when an improvement moves, its corrective
        /// action views move with it because they live inside the improvement view.
        /// </summary>
        private void handleImprovementChanged(AssessmentImprovementV1 changedImprovement) {
            if (_improvementViews.ContainsKey(changedImprovement.Guid) == false) {
                addImprovementView(changedImprovement);
                return;
            }

            if (_controller.IsImprovementKnown(changedImprovement.Guid) == false) {
                removeImprovementView(changedImprovement.Guid);
                return;
            }

            var improvementView = _improvementViews[changedImprovement.Guid];
            var currentCapabilityView = _capabilityViews.Values.FirstOrDefault(cv => cv.ImprovementViews.Contains(improvementView));
            var newCapabilityView = _capabilityViews.Values.FirstOrDefault(cv => cv.Capability.Guid == changedImprovement.CapabilityId);

            if (currentCapabilityView != newCapabilityView) {
                if (currentCapabilityView != null) currentCapabilityView.ImprovementViews.Remove(improvementView);
                if (newCapabilityView != null) newCapabilityView.ImprovementViews.Add(improvementView);
            }
        }

        private void handleLessonsChanged(IEnumerable<AssessmentLessonV1> changedLessons) {
            foreach (var changedLesson in changedLessons) {
                handleLessonChanged(changedLesson);
            }
        }

        /// <summary>
        /// Same three-way rule as handleStrengthChanged, applied to lesson views.
        /// </summary>
        private void handleLessonChanged(AssessmentLessonV1 changedLesson) {
            if (_lessonViews.ContainsKey(changedLesson.Guid) == false) {
                addLessonView(changedLesson);
                return;
            }

            if (_controller.IsLessonKnown(changedLesson.Guid) == false) {
                removeLessonView(changedLesson.Guid);
                return;
            }

            var lessonView = _lessonViews[changedLesson.Guid];
            var currentCapabilityView = _capabilityViews.Values.FirstOrDefault(cv => cv.LessonViews.Contains(lessonView));
            var newCapabilityView = _capabilityViews.Values.FirstOrDefault(cv => cv.Capability.Guid == changedLesson.CapabilityId);

            if (currentCapabilityView != newCapabilityView) {
                if (currentCapabilityView != null) currentCapabilityView.LessonViews.Remove(lessonView);
                if (newCapabilityView != null) newCapabilityView.LessonViews.Add(lessonView);
            }
        }

        private void handleCorrectiveActionsChanged(IEnumerable<AssessmentCorrectiveActionV1> changedCorrectiveActions) {
            foreach (var changedCorrectiveAction in changedCorrectiveActions) {
                handleCorrectiveActionChanged(changedCorrectiveAction);
            }
        }

        /// <summary>
        /// Same three-way rule, but the parent is an improvement view, matched by comparing
        /// ImprovementId with the Guid of the improvement that view edits.
        /// </summary>
        private void handleCorrectiveActionChanged(AssessmentCorrectiveActionV1 changedCorrectiveAction) {
            if (_correctiveActionViews.ContainsKey(changedCorrectiveAction.Guid) == false) {
                addCorrectiveActionView(changedCorrectiveAction);
                return;
            }

            if (_controller.IsCorrectiveActionKnown(changedCorrectiveAction.Guid) == false) {
                removeCorrectiveActionView(changedCorrectiveAction.Guid);
                return;
            }

            var correctiveActionView = _correctiveActionViews[changedCorrectiveAction.Guid];
            var currentImprovementView = _improvementViews.Values.FirstOrDefault(iv => iv.CorrectiveActionViews.Contains(correctiveActionView));
            var newImprovementView = _improvementViews.Values.FirstOrDefault(iv => iv.ItemBeingEdited.Guid == changedCorrectiveAction.ImprovementId);

            if (currentImprovementView != newImprovementView) {
                if (currentImprovementView != null) currentImprovementView.CorrectiveActionViews.Remove(correctiveActionView);
                if (newImprovementView != null) newImprovementView.CorrectiveActionViews.Add(correctiveActionView);
            }
        }

        /// <summary>
        /// Does nothing for an unknown id. The view is detached from its parent collection before
        /// Dispose and then dropped from the index, so the parent search can still find it by
        /// reference.
        /// </summary>
        private void removeStrengthView(Guid strengthId) {
            if (_strengthViews.ContainsKey(strengthId) == false) return;

            var strengthView = _strengthViews[strengthId];
            var currentCapabilityView = _capabilityViews.Values.FirstOrDefault(cv => cv.StrengthViews.Contains(strengthView));
            if (currentCapabilityView != null) currentCapabilityView.StrengthViews.Remove(strengthView);

            strengthView.Dispose();
            _strengthViews.Remove(strengthId);
        }

        /// <summary>
        /// Same steps as removeStrengthView, for an improvement view and its capability view's
        /// collection.
        /// </summary>
        private void removeImprovementView(Guid improvementId) {
            if (_improvementViews.ContainsKey(improvementId) == false) return;

            var improvementView = _improvementViews[improvementId];
            var currentCapabilityView = _capabilityViews.Values.FirstOrDefault(cv => cv.ImprovementViews.Contains(improvementView));
            if (currentCapabilityView != null) currentCapabilityView.ImprovementViews.Remove(improvementView);

            improvementView.Dispose();
            _improvementViews.Remove(improvementId);
        }

        /// <summary>
        /// Same steps as removeStrengthView, for lesson views.
        /// </summary>
        private void removeLessonView(Guid lessonId) {
            if (_lessonViews.ContainsKey(lessonId) == false) return;

            var lessonView = _lessonViews[lessonId];
            var currentCapabilityView = _capabilityViews.Values.FirstOrDefault(cv => cv.LessonViews.Contains(lessonView));
            if (currentCapabilityView != null) currentCapabilityView.LessonViews.Remove(lessonView);

            lessonView.Dispose();
            _lessonViews.Remove(lessonId);
        }

        /// <summary>
        /// Same steps, with the parent searched among improvement views.
        /// </summary>
        private void removeCorrectiveActionView(Guid correctiveId) {
            if (_correctiveActionViews.ContainsKey(correctiveId) == false) return;

            var correctiveView = _correctiveActionViews[correctiveId];
            var currentImprovementView = _improvementViews.Values.FirstOrDefault(iv => iv.CorrectiveActionViews.Contains(correctiveView));
            if (currentImprovementView != null) currentImprovementView.CorrectiveActionViews.Remove(correctiveView);
            correctiveView.Dispose();
            _correctiveActionViews.Remove(correctiveId);
        }

        public ObservableCollection<ExtensionEditorViewModelBase> TopLevelViews {
            get { return _topLevelViews; }
        }

        public bool HasObjectivesOrCapabilities {
            // True only with at least two top-level views; a count of 1 reads as false.
            get { return _topLevelViews != null && _topLevelViews.Count > 1; }
        }

        /// <summary>
        /// Clears the indexes and the top-level list, then walks each objective's capabilities as
        /// returned by the controller, so the tree reflects current data.
        /// </summary>
        private void rebuildViews() {
            _capabilityViews.Clear();
            _strengthViews.Clear();
            _improvementViews.Clear();
            _lessonViews.Clear();
            _topLevelViews.Clear();

            var scenarioData = _controller.ScenarioData;
            // With no scenario data or no objectives, only the NullCapability view is created.
            if (scenarioData != null && scenarioData.Objectives != null) {
                foreach (var objective in scenarioData.Objectives) {
                    // The NamedParameter supplies the constructor argument named objective; other
                    // arguments come from the container.
                    var objectiveView = _lifetimeScope.Resolve<ScenarioObjectiveV1ReviewEditorViewModel>(new NamedParameter("objective", objective));
                    foreach (var capability in _controller.GetCapabilitiesForObjective(objective.Guid)) {
                        addCapabilityView(capability, objectiveView);
                    }

                    // Each objective view is added only after its capability views are filled in.
                    _topLevelViews.Add(objectiveView);
                }
            }

            // Called after all objectives, so this view is built last; it collects the strengths,
            // improvements and lessons the controller returns for NullCapability's Guid.
            addCapabilityView(ScenarioCapabilityV1.NullCapability, null);
            // The top-level list changes only during a rebuild, so this flag is announced once per
            // rebuild.
            RaisePropertyChanged("HasObjectivesOrCapabilities");
        }

        private ScenarioCapabilityV1ReviewEditorViewModel addCapabilityView(ScenarioCapabilityV1 capability, ScenarioObjectiveV1ReviewEditorViewModel objectiveView) {
            ScenarioCapabilityV1ReviewEditorViewModel capabilityView;
            // A capability with Guid.Empty gets an unlinked-items view placed directly in
            // TopLevelViews. Any other capability goes under its objective view, which must
            // therefore be non-null.
            if (capability.Guid == Guid.Empty) {
                capabilityView = _lifetimeScope.Resolve<UnlinkedItemsV1ReviewEditorViewModel>(new NamedParameter("capability", capability));
                _topLevelViews.Add(capabilityView);
            }
            else {
                capabilityView = _lifetimeScope.Resolve<ScenarioCapabilityV1ReviewEditorViewModel>(new NamedParameter("capability", capability));
                objectiveView.CapabilityViews.Add(capabilityView);
            }
            
            // Keyed by capability Guid; a repeated Guid overwrites the entry, so later lookups
            // find only the last view built for it.
            _capabilityViews[capability.Guid] = capabilityView;

            // Child items are loaded from the controller by this capability's Guid, so each
            // capability view starts with its full set of strengths, improvements and lessons.
            foreach (var strength in _controller.GetStrengthsForCapability(capability.Guid)) {
                addStrengthView(strength, capabilityView);
            }

            foreach (var improvement in _controller.GetImprovementsForCapability(capability.Guid)) {
                addImprovementView(improvement, capabilityView);
            }

            foreach (var lesson in _controller.GetLessonsForCapability(capability.Guid)) {
                addLessonView(lesson, capabilityView);
            }

            return capabilityView;
        }

        /// <summary>
        /// Also builds the corrective action views for this improvement, so a newly added
        /// improvement arrives with its existing corrective actions.
        /// </summary>
        private void addImprovementView(AssessmentImprovementV1 improvement, ScenarioCapabilityV1ReviewEditorViewModel capabilityView) {
            var improvementView = _lifetimeScope.Resolve<AssessmentImprovementV1InlineEditorViewModel>(new NamedParameter("improvement", improvement));
            capabilityView.ImprovementViews.Add(improvementView);
            // Indexer assignment rather than Add, so a repeated Guid replaces the index entry
            // instead of throwing.
            _improvementViews[improvement.Guid] = improvementView;

            foreach (var corrective in _controller.GetCorrectiveActionsForImprovement(improvement.Guid)) {
                addCorrectiveActionView(corrective, improvementView);
            }
        }

        private void addLessonView(AssessmentLessonV1 lesson, ScenarioCapabilityV1ReviewEditorViewModel capabilityView) {
            var lessonView = _lifetimeScope.Resolve<AssessmentLessonV1InlineEditorViewModel>(new NamedParameter("lesson", lesson));
            capabilityView.LessonViews.Add(lessonView);
            _lessonViews[lesson.Guid] = lessonView;
        }

        private void addStrengthView(AssessmentStrengthV1 strength, ScenarioCapabilityV1ReviewEditorViewModel capabilityView) {
            var strengthView = _lifetimeScope.Resolve<AssessmentStrengthV1InlineEditorViewModel>(new NamedParameter("strength", strength));
            capabilityView.StrengthViews.Add(strengthView);
            _strengthViews[strength.Guid] = strengthView;
        }

        /// <summary>
        /// Used for change events: places the strength under the view of its CapabilityId. If no
        /// such capability view exists, nothing is created or indexed, so a later change to the
        /// same strength is again treated as new.
        /// </summary>
        private void addStrengthView(AssessmentStrengthV1 strength) {
            if (_capabilityViews.ContainsKey(strength.CapabilityId)) addStrengthView(strength, _capabilityViews[strength.CapabilityId]);
        }

        /// <summary>
        /// Same lookup as the strength overload; an improvement with no matching capability view is
        /// not shown.
        /// </summary>
        private void addImprovementView(AssessmentImprovementV1 improvement) {
            if (_capabilityViews.ContainsKey(improvement.CapabilityId)) addImprovementView(improvement, _capabilityViews[improvement.CapabilityId]);
        }

        private void addLessonView(AssessmentLessonV1 lesson) {
            if (_capabilityViews.ContainsKey(lesson.CapabilityId)) addLessonView(lesson, _capabilityViews[lesson.CapabilityId]);
        }

        private void addCorrectiveActionView(AssessmentCorrectiveActionV1 corrective, AssessmentImprovementV1InlineEditorViewModel improvementView) {
            var correctiveActionView = _lifetimeScope.Resolve<AssessmentCorrectiveActionV1InlineEditorViewModel>(new NamedParameter("corrective", corrective));
            improvementView.CorrectiveActionViews.Add(correctiveActionView);
            _correctiveActionViews[corrective.Guid] = correctiveActionView;
        }

        private void addCorrectiveActionView(AssessmentCorrectiveActionV1 corrective) {
            // A corrective action whose improvement has no view is dropped here and is tried again
            // as new on its next change.
            if (_improvementViews.ContainsKey(corrective.ImprovementId)) addCorrectiveActionView(corrective, _improvementViews[corrective.ImprovementId]);
        }
    }
}

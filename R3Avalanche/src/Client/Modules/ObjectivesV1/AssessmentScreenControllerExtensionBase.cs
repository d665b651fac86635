/*
 * Base for assessment-screen extensions: subclasses supply scenario loading, item lookup, drop
 * rules and the handling of add, change, delete and move requests, while this class orders startup
 * and connects the handlers to the default MVVM Light messenger. Start loads scenario data, copies
 * the current session assessment into _assessment, runs the validation hook, then registers five
 * handlers. Each DocumentRefreshedMessage re-reads the assessment, so _assessment reflects the
 * latest refresh. Dispose unregisters the same five handlers. External timeline drops are first
 * resolved to a managed item by type and Guid before the subclass decides on or performs the move.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using R3.Avalanche.Client.Modules;
using R3.Avalanche.Types;
using R3.Avalanche.Types.Client;

namespace R3.Avalanche.Client.Modules.ObjectivesV1 {
  public abstract class AssessmentScreenControllerExtensionBase : IAssessmentScreenControllerExtension {
    /// <summary>
    /// Unset until Start; afterwards replaced by fetchLatestAssessmentData on every document
    /// refresh.
    /// </summary>
    protected SessionAssessment _assessment;
    protected abstract void fetchScenarioData();
    protected abstract bool isManagedItemDropAllowedOnTimeline(IGuiEditableItem item, double proposedTime, TrackReference proposedTrack, out string reasonNotAllowed);
    protected abstract IGuiEditableItem getManagedItem(Type itemType, Guid itemGuid);
    protected abstract bool isItemManagedByExtension(IGuiEditableItem item);

    protected abstract void processItemMove(IGuiEditableItem item, double proposedTime, TrackReference proposedTrack);
    protected abstract void processItemAddRequest(EditableItemsAddRequest addRequest);
    protected abstract void processItemChangeRequest(EditableItemsChangeRequest changeRequest);
    protected abstract void processItemDeleteRequest(EditableItemsDeleteRequest deleteRequest);
    public IScenarioContext ScenarioContext { get; set; }
    public ISessionReviewContext SessionReviewContext { get; set; }

    /// <summary>
    ///   Gets or sets the display name lookup.
    /// </summary>
    /// <value>The display name lookup.</value>
    public IDisplayNameLookup DisplayNameLookup { get; set; }

    /// <summary>
    /// Only stores the contexts; nothing is read from them until Start.
    /// </summary>
    protected AssessmentScreenControllerExtensionBase(IDisplayNameLookup displayNameLookup,
                                                    IScenarioContext scenarioContext, ISessionReviewContext sessionReviewContext) {
      DisplayNameLookup = displayNameLookup;
      ScenarioContext = scenarioContext;
      SessionReviewContext = sessionReviewContext;
    }

    /// <summary>
    ///   Starts this instance.
    /// </summary>
    public virtual void Start() {
      // Scenario data is fetched before the assessment and validation runs after both, so an
      // override of performDataValidation can use either; handlers are registered last so no
      // request arrives before data is loaded.
      fetchScenarioData();
      fetchLatestAssessmentData();
      performDataValidation();
      // subscribe to events
      Messenger.Default.Register<EditableItemsAddRequest>(this, processItemAddRequest);
      // Each handler is registered against this instance, and Dispose unregisters the same message
      // type and handler pairs, so the two lists must be kept in step.
      Messenger.Default.Register<EditableItemsChangeRequest>(this, processItemChangeRequest);
      Messenger.Default.Register<EditableItemsDeleteRequest>(this, processItemDeleteRequest);
      Messenger.Default.Register<EditableItemsChangedMessage>(this, handleItemChanged);
      Messenger.Default.Register<DocumentRefreshedMessage>(this, handleDocumentRefreshed);
    }

    /// <summary>
    ///   Disposes this instance.
    /// </summary>
    public virtual void Dispose() {
      // unsubscribe from events
      Messenger.Default.Unregister<EditableItemsAddRequest>(this, processItemAddRequest);
      Messenger.Default.Unregister<EditableItemsChangeRequest>(this, processItemChangeRequest);
      Messenger.Default.Unregister<EditableItemsDeleteRequest>(this, processItemDeleteRequest);
      Messenger.Default.Unregister<EditableItemsChangedMessage>(this, handleItemChanged);
      Messenger.Default.Unregister<DocumentRefreshedMessage>(this, handleDocumentRefreshed);
    }

    /// <summary>
    /// Called at Start and again on each DocumentRefreshedMessage; overrides that load more data
    /// run on both paths.
    /// </summary>
    protected virtual void fetchLatestAssessmentData() {
      _assessment = SessionReviewContext.SessionAssessment;
    }

    /// <summary>
    /// Empty hook run once per Start, after both fetches; it is not called again on document
    /// refresh.
    /// </summary>
    protected virtual void performDataValidation() {
    }

    public bool IsItemManagedByExtension(IGuiEditableItem item) {
      return isItemManagedByExtension(item);
    }

    /// <summary>
    /// Determine if external item is allowed, if not set reason not allowed. Returns false if not
    /// a managed item either.
    /// </summary>
    public bool IsExternalItemDropAllowedOnTimeline(ExternalTimelineItemReference externalItemReference, double proposedTime, TrackReference proposedTrack, ref string reasonNotAllowed) {
      // If the reference does not resolve to a managed item, the reason is cleared to null and
      // false is returned, so "not ours" and "refused without reason" look the same to the caller.
      IGuiEditableItem item = getManagedItem(externalItemReference.ItemType, externalItemReference.ItemGuid);
      if (item != null) return isManagedItemDropAllowedOnTimeline(item, proposedTime, proposedTrack, out reasonNotAllowed);
      reasonNotAllowed = null;
      return false;
    }

    /// <summary>
    /// Unlike the external variant, no lookup or managed check is done; the item goes straight to
    /// the subclass rule.
    /// </summary>
    public bool IsItemDropAllowedOnTimeline(IGuiEditableItem item, double proposedTime, TrackReference proposedTrack, out string reasonNotAllowed) {
      return isManagedItemDropAllowedOnTimeline(item, proposedTime, proposedTrack, out reasonNotAllowed);
    }

    /// <summary>
    /// Responds and initiates an update by the extension.
    /// </summary>
    public void HandleExternalItemDroppedOnTimeline(ExternalTimelineItemReference externalItemReference, double proposedTime, TrackReference proposedTrack) {
      // References that getManagedItem cannot resolve are ignored without any message.
      IGuiEditableItem item = getManagedItem(externalItemReference.ItemType, externalItemReference.ItemGuid);
      if (item != null) processItemMove(item, proposedTime, proposedTrack);
    }

    //--------------------------------------------------------------------------
    // Event handlers
    //--------------------------------------------------------------------------
    private void handleDocumentRefreshed(DocumentRefreshedMessage obj) {
      fetchLatestAssessmentData();
    }

    /// <summary>
    /// Changed-item messages are received but do nothing here, and since this is private a subclass
    /// cannot hook into them.
    /// </summary>
    private void handleItemChanged(EditableItemsChangedMessage obj) {
    }
  }
}

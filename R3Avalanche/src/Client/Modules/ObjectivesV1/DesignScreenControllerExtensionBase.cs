/*
 * Base for design-screen extensions: subclasses handle add, change and delete requests, and this
 * class loads the scenario details and connects those handlers to the default MVVM Light
 * messenger. Start copies ScenarioDesignerContext.ScenarioDetails into _scenarioDetails before
 * registering five handlers, so no request reaches a subclass before the details are loaded;
 * Dispose unregisters the same five. Each DocumentRefreshedMessage writes a trace line and
 * re-reads the details, so ScenarioDetails exposes the copy taken at the latest Start or refresh.
 * Drops of external items onto the timeline are refused and ignored.
 */
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using R3.Avalanche.Client.Modules;
using R3.Avalanche.Types;
using R3.Avalanche.Types.Client;
using System.Diagnostics;

namespace R3.Avalanche.Client.Modules.ObjectivesV1 {
  public abstract class DesignScreenControllerExtensionBase : IDesignScreenControllerExtension {
    /// <summary>
    /// Null until Start; replaced on every document refresh.
    /// </summary>
    protected ScenarioDetails _scenarioDetails;

    protected abstract void processItemAddRequest(EditableItemsAddRequest addRequest);
    protected abstract void processItemChangeRequest(EditableItemsChangeRequest changeRequest);
    protected abstract void processItemDeleteRequest(EditableItemsDeleteRequest deleteRequest);

    public IScenarioContext ScenarioContext { get; set; }
    public IScenarioDesignerContext ScenarioDesignerContext { get; set; }
    public IDisplayNameLookup DisplayNameLookup { get; set; }

    /// <summary>
    /// Only stores the contexts; scenario details are not read until Start.
    /// </summary>
    protected DesignScreenControllerExtensionBase(IDisplayNameLookup displayNameLookup,
                                                    IScenarioContext scenarioContext, IScenarioDesignerContext scenarioDesignerContext) {
      DisplayNameLookup = displayNameLookup;
      ScenarioContext = scenarioContext;
      ScenarioDesignerContext = scenarioDesignerContext;
    }

    /// <summary>
    /// Read-only view of the field, not a live read of the designer context; it changes only when
    /// fetchLatestScenarioData runs.
    /// </summary>
    public ScenarioDetails ScenarioDetails { get { return _scenarioDetails; } }

    /// <summary>
    /// Invokes to allow extensions to load data and get ready to process changes
    /// of the underlying scenario.
    /// </summary>
    public virtual void Start() {
      fetchLatestScenarioData();

      // subscribe to events
      Messenger.Default.Register<EditableItemsAddRequest>(this, processItemAddRequest);
      Messenger.Default.Register<EditableItemsChangeRequest>(this, processItemChangeRequest);
      Messenger.Default.Register<EditableItemsDeleteRequest>(this, processItemDeleteRequest);
      Messenger.Default.Register<EditableItemsChangedMessage>(this, handleItemChanged);
      Messenger.Default.Register<DocumentRefreshedMessage>(this, handleDocumentRefreshed);
    }

    public virtual void Dispose() {
      // unsubscribe from events
      Messenger.Default.Unregister<EditableItemsAddRequest>(this, processItemAddRequest);
      Messenger.Default.Unregister<EditableItemsChangeRequest>(this, processItemChangeRequest);
      Messenger.Default.Unregister<EditableItemsDeleteRequest>(this, processItemDeleteRequest);
      Messenger.Default.Unregister<EditableItemsChangedMessage>(this, handleItemChanged);
      Messenger.Default.Unregister<DocumentRefreshedMessage>(this, handleDocumentRefreshed);
    }

    /// <summary>
    /// Virtual so subclasses can load more; runs both at Start and on each refresh.
    /// </summary>
    protected virtual void fetchLatestScenarioData() {
      _scenarioDetails = ScenarioDesignerContext.ScenarioDetails;
    }

    /// <summary>
    /// Not supported so always returns false and no reason why.
    /// </summary>
    public bool IsExternalItemDropAllowedOnTimeline(ExternalTimelineItemReference externalItemReference, double proposedTime, TrackReference proposedTrack) {
      // Unlike the assessment base, this overload has no reason parameter and does no item lookup.
      return false;
    }

    /// <summary>
    /// Not supported.
    /// </summary>
    public void HandleExternalItemDroppedOnTimeline(ExternalTimelineItemReference externalItemReference, double proposedTime, TrackReference proposedTrack) {
    }

    private void handleDocumentRefreshed(DocumentRefreshedMessage obj) {
      Trace.WriteLine("Controller everything changed");
      fetchLatestScenarioData();
    }

    /// <summary>
    /// Changed-item messages are received but ignored; being private, this cannot be extended by
    /// subclasses.
    /// </summary>
    private void handleItemChanged(EditableItemsChangedMessage obj) {
    }
  }
}

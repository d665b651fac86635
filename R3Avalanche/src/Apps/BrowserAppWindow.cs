/*
 * Hosts an embedded web browser as a simulated app and routes each navigation it starts through
 * domain mappings that plugin behaviours register. A StartNavigate event is filtered, a mailto
 * link becomes a compose window, a file URL is rewritten to its mapped domain, and the owning
 * behaviour may veto the request. After that, processUserAction serves it from a file system
 * folder, another website, a local web server or a hosted user control. Domain registrations live
 * in two dictionaries guarded by sync, and readers work on copies of them. Back and forward use
 * urlHistory with siteNavigationIndex, and InternalBrowserCapabilities lets other threads drive
 * the window by marshalling calls onto its GUI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Lifetime;
using System.Threading;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using ExtendedWebBrowser2;
using R3.Avalanche.Apps.Base;
using R3.Avalanche.Core;
using R3.Avalanche.PluginLoader;
using R3.Avalanche.Plugin;
using R3.Avalanche.Plugin.Loader;
using R3.Avalanche.Plugin.Plugin;
using R3.Avalanche.SimApp;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Apps
{
  public partial class BrowserAppWindow : CoreAppWindowBase, IAppClientBehaviour, IInternalWebAppClientCapabilities
  {
    /// <summary>
    /// Visited URLs, already passed through rewriteURIToRightDomainIfNeeded. siteNavigationIndex
    /// points at the entry being shown, and the entries after it form the forward history.
    /// </summary>
    private List<string> urlHistory = new List<string>();
    private int siteNavigationIndex;
    /// <summary>
    /// Set just before a file-system navigation is replaced with its served address. The
    /// StartNavigate raised by that replacement is then skipped once, and the flag is cleared.
    /// </summary>
    private bool isNavigatingFromTemplate;
    /// <summary>
    /// Set by NavigateBack and NavigateForward so the next addToHistory leaves the list alone;
    /// addToHistory clears it again.
    /// </summary>
    private bool isFromBackForwardEvent;

    private AppClientSystem appClientSystem;
    /// <summary>
    /// Get and post data of the last main-frame navigation. getServerRequestData reuses them when a
    /// later request carries none, and browse with is_forward true resets both to null.
    /// </summary>
    private Dictionary<String, String> existingGetData;
    private Dictionary<String, String> existingPostData;
    private List<WebAppClientBehaviourData> behaviours;
    /// <summary>
    /// Maps each behaviour back to its registration data and is built by Initialise.
    /// getWebAppClientBehaviour ignores domain owners that are missing here.
    /// </summary>
    private Dictionary<IWebAppClientBehaviour, WebAppClientBehaviourData> typePerWebAppClientBehaviourData;
    private AppClient appClient;
    private AppDetails appDetails;
    private String homeWebsite = "";
    private ITemplateSubstitutor avalancheInternalSubstitutor = new PrivarelTemplateSubstitutor();
    /// <summary>
    /// Guards domainToProviders and domainToDomainMapping. Readers copy a dictionary under the lock
    /// and iterate the copy, so RegisterDomain can change the originals while a lookup is running.
    /// </summary>
    private object sync = new object();
    private WebBrowser parentBrowserWindow;
    private BrowserScriptingProxy scriptingProxy;
    /// <summary>
    /// Set first thing in Dispose; RegisterDomain and browse return early once it is true.
    /// </summary>
    private bool isStopped;

    // Main domain to behaviour collection for handling domain requests
    private Dictionary<string, IWebAppClientBehaviour> domainToProviders = new Dictionary<string, IWebAppClientBehaviour>();
    /// <summary>
    /// Keyed by the same domain strings as domainToProviders, and RegisterDomain writes both
    /// together. A lookup matches when the lowercased URL starts with a key.
    /// </summary>
    private Dictionary<string, DomainMapping> domainToDomainMapping = new Dictionary<string, DomainMapping>();
    /// <summary>
    /// The hosted control shown for a BrowserExtensibility mapping, with the floating window below
    /// that carries it. Both are replaced and disposed only through updateWebPageControlPanel.
    /// </summary>
    private WebPageControlBase currentWebPageControl;
    private FloatingContentWindow currentFloatingContentWindow;
    private IBrowserCapabilities browserCapabilities;
    /// <summary>
    /// Modal dialog trackers keyed by UniqueWindowId, filled by ShowModalDialogOnBrowser.
    /// </summary>
    private Dictionary<string, ModalDialogData> modalDialogs = new Dictionary<string, ModalDialogData>();

    public BrowserAppWindow()
    {
      // Designer setup runs first so the browser control exists before its extended events are
      // attached below.
      InitializeComponent();

      browserCapabilities = new InternalBrowserCapabilities(this);
      scriptingProxy = new BrowserScriptingProxy(this);

      iExplorerPageWindow.ScriptErrorsSuppressed = true;
      iExplorerPageWindow.StartNavigate += iExplorerPageWindow_StartNavigate;
      iExplorerPageWindow.OnKeyPressed += iExplorerPageWindow_OnKeyPressed;
      iExplorerPageWindow.DownloadComplete += iExplorerPageWindow_DownloadComplete;
      iExplorerPageWindow.DocumentCompleted += iExplorerPageWindow_DocumentCompleted;
      iExplorerPageWindow.Closing += iExplorerPageWindow_Closing;
      iExplorerPageWindow.Navigating += iExplorerPageWindow_Navigating;
      iExplorerPageWindow.ReadyStateChanged += iExplorerPageWindow_OnReadyStateChangedEvent;
      iExplorerPageWindow.StartNewWindow += iExplorerPageWindow_StartNewWindow;

      // The stop button starts hidden; after this its visibility follows its Enabled state through
      // stopLoadingButton_EnabledChanged.
      stopLoadingButton.Visible = false;

      // Selecting the whole address on mouse up lets a click into the box pick the full URL for
      // replacement.
      urlComboBox.TextBox.MouseUp += urlComboBox_GotFocus;
    }

    /// <summary>
    /// Lets other threads, and other app domains through its marshal-by-reference base, drive the
    /// window. The getters that read the form run on the GUI thread and wait for the value. Setters
    /// and commands are queued with BeginInvoke and return at once.
    /// </summary>
    class InternalBrowserCapabilities : SponsoredMarshalByRefObject, IBrowserCapabilities
    {
      private BrowserAppWindow window;

      public InternalBrowserCapabilities(BrowserAppWindow window)
      {
        this.window = window;
      }

      public string WindowTitle
      {
        get { return executeInGUI(() => window.Text); }
        set { executeNonBlocking(() => window.Text = value); }
      }

      public string ActiveLocationURL
      {
        get { return executeInGUI(() => window.ActiveLocationURL); }
      }

      public Point WindowLocation
      {
        get { return executeInGUI(() => window.Location); }
        set { executeNonBlocking(() => setWindowLocation(value)); }
      }

      /// <summary>
      /// Index of the screen the window is on, or 0 while the window has no handle.
      /// </summary>
      private int currentScreenIndex
      {
        get
        {
          if (window.Handle == IntPtr.Zero)
          {
            return 0;
          }

          return DisplayManager.GetActualScreenIndex(window.Handle);
        }
      }

      private Rectangle currentValidBound
      {
        get
        {
          return window.appClient.GetValidBoundsForScreenIndex(currentScreenIndex);
        }
      }

      /// <summary>
      /// Clamps only the left and top edges to the valid bounds of the current screen. With bounds
      /// starting at (0, 40), a request for (-50, 10) becomes (0, 40); the right and bottom edges
      /// are not limited.
      /// </summary>
      private void setWindowLocation(Point value)
      {
        Rectangle currentScreenBound = currentValidBound;

        int valX = Math.Max(value.X, currentScreenBound.Left);
        int valY = Math.Max(value.Y, currentScreenBound.Top);

        window.Location = new Point(valX, valY);
      }

      public Size WindowSize
      {
        get { return executeInGUI(() => window.Size); }
        set { executeNonBlocking(() => setWindowSize(value)); }
      }

      private void setWindowSize(Size value)
      {
        window.Size = value;
      }

      public bool IsResizable
      {
        get { return executeInGUI(() => window.FormBorderStyle == FormBorderStyle.Sizable); }
        set { executeNonBlocking(() => window.FormBorderStyle = value ? FormBorderStyle.Sizable : FormBorderStyle.FixedSingle); }
      }

      public bool NavigationToolbarVisible
      {
        get { return executeInGUI(() => window.NavigationToolbarVisible); }
        set { executeNonBlocking(() => window.NavigationToolbarVisible = value); }
      }

      public bool MenuBarVisible
      {
        get { return executeInGUI(() => window.MenuBarVisible); }
        set { executeNonBlocking(() => window.MenuBarVisible = value); }
      }

      public bool StatusBarVisible
      {
        get { return executeInGUI(() => window.StatusBarVisible); }
        set { executeNonBlocking(() => window.StatusBarVisible = value); }
      }

      public object BrowserActiveXInstance
      {
        get { return executeInGUI(() => window.ActiveXInstance); }
      }

      public IWebAppClientCapabilities WebAppClientCapabilities
      {
        get { return window; }
      }

      /// <summary>
      /// Returns silently when the window has no handle yet, because BeginInvoke needs one. The
      /// queued call also does nothing while no document is loaded.
      /// </summary>
      public void InvokeScript(string scriptName, params object[] args)
      {
        if (!window.IsHandleCreated)
          return;

        executeNonBlocking(() =>
        {
          if (window.iExplorerPageWindow.Document != null)
          {
            window.iExplorerPageWindow.Document.InvokeScript(scriptName, args);
          }
        });
      }

      /// <summary>
      /// Back and forward requested from other threads run on the GUI thread without waiting, and
      /// the same history bounds apply as for the buttons.
      /// </summary>
      public void NavigateBack()
      {
        executeNonBlocking(() => window.NavigateBack());
      }

      public void NavigateForward()
      {
        executeNonBlocking(() => window.NavigateForward());
      }

      /// <summary>
      /// Blocks the calling thread until the delegate has run on the window's thread, then returns
      /// the value the delegate stored in the captured local.
      /// </summary>
      private T executeInGUI<T>(ActionWithResult<T> method)
      {
        T result = default(T);

        GuiThreadInvoker.InvokeAndWait(window, () => result = method());

        return result;
      }

      /// <summary>
      /// Queues the action on the window's message loop and returns without waiting, so an
      /// exception thrown by a setter never reaches the caller.
      /// </summary>
      private void executeNonBlocking(Action method)
      {
        window.BeginInvoke(method);
      }
    }

    /// <summary>
    /// Makes a hosted window behave modally over the browser. The browser is disabled, and a
    /// thread-pool loop keeps bringing the dialog to the front until it closes.
    /// </summary>
    class ModalDialogData
    {
      private HostedAppWindowInAppDomain modalDialog;
      private Form modalDialogForm;
      private BrowserAppWindow browserWindow;

      public ModalDialogData(IAppWindow modalDialog, BrowserAppWindow browserWindow)
      {
        this.modalDialog = (HostedAppWindowInAppDomain)modalDialog;
        modalDialogForm = this.modalDialog.RemoteForm;
        this.browserWindow = browserWindow;

        // Activating the disabled browser, for example from the taskbar, brings the dialog back on
        // top.
        this.browserWindow.Activated += browserWindow_Activated;

        this.browserWindow.Enabled = false;

        ThreadPoolInvoker.Queue(mainThread);
      }

      private void browserWindow_Activated(Object sender, EventArgs e)
      {
        modalDialog.MakeActiveAndVisible();
      }

      /// <summary>
      /// Polls every 100 ms while the dialog has no result, is still visible and the browser is
      /// neither disposed nor hidden; each check is marshalled to the GUI thread. When the loop
      /// ends, the cleanup is posted to the GUI thread without waiting. An exception inside the
      /// loop ends it without running finishAction.
      /// </summary>
      private void mainThread()
      {
        try
        {
          while (modalDialogForm.DialogResult == DialogResult.None && modalDialogForm.Visible && isFormUsable(browserWindow))
          {
            if (isFormFocused(browserWindow))
            {
              modalDialog.MakeActiveAndVisible();
            }

            Thread.Sleep(100);
          }

          GuiAction.DoWithoutBlocking(finishAction);
        }
        catch (Exception)
        {
          Devel.DebuggerBreak();
        }
      }

      /// <summary>
      /// Undoes the constructor. It unsubscribes, then re-enables and raises the browser only if it
      /// is still usable, and finally lets the dialog run its close callback before closing it.
      /// </summary>
      private void finishAction()
      {
        browserWindow.Activated -= browserWindow_Activated;

        if (isFormUsable(browserWindow))
        {
          browserWindow.Enabled = true;
          browserWindow.BringToFront();
        }

        modalDialog.HandleModalDialogCloseCallback();
        modalDialog.Close();
      }

      private static bool isFormUsable(Form parent)
      {
        bool is_usable = false;

        GuiThreadInvoker.InvokeAndWait(parent, () => is_usable = !parent.IsDisposed && parent.Visible);

        return is_usable;
      }

      private static bool isFormFocused(Form parent)
      {
        bool is_focused = false;

        GuiThreadInvoker.InvokeAndWait(parent, () => is_focused = parent.Focused);

        return is_focused;
      }
    }

    /// <summary>
    /// When a page asks for a new window, the app client opens a second browser window at the
    /// requested URL. That window's ActiveX instance is handed back as the automation object of the
    /// new window.
    /// </summary>
    private void iExplorerPageWindow_StartNewWindow(object sender, BrowserExtendedNavigatingEventArgs e)
    {
      IBrowserCapabilities iBrowserCapabilities = appClient.OpenBrowserWindow(e.Url.AbsoluteUri);
      e.AutomationObject = iBrowserCapabilities.BrowserActiveXInstance;
    }

    private static void iExplorerPageWindow_OnReadyStateChangedEvent(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// The busy indicator is shown here and hidden again in DocumentCompleted.
    /// </summary>
    private void iExplorerPageWindow_Navigating(object sender, WebBrowserNavigatingEventArgs e)
    {
      loadingAnimation.Show();
    }

    void iExplorerPageWindow_Closing()
    {
      Close();
    }

    private void iExplorerPageWindow_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
    {
      // Runs on each completed document, because each document has its own script window whose
      // opener has to be set again.
      setParentBrowser(parentBrowserWindow);

      loadingAnimation.Hide();
    }

    /// <summary>
    /// URL of the last page whose window Load fired; browseRequest and refreshPage reset it to
    /// null.
    /// </summary>
    private string previouslyDownloadedCompletelyUrl;

    /// <summary>
    /// Copies the page title and hooks script errors and the Load event on the page's window. The
    /// Load handler is removed before it is added so repeated downloads of the same window do not
    /// stack handlers. Any exception from the removal is ignored.
    /// </summary>
    private void iExplorerPageWindow_DownloadComplete(object sender, System.EventArgs e)
    {
      HtmlDocument document = iExplorerPageWindow.Document;

      if (document != null)
      {
        Text = document.Title;

        HtmlWindow window = document.Window;

        if (window != null)
        {
          window.Error += Window_Error;

          try
          {
            window.Load -= htmlWindow_Load;
          }
          catch
          {

          }

          window.Load += new HtmlElementEventHandler(htmlWindow_Load);
        }
      }
    }

    /// <summary>
    /// A second Load for the same URL with no browse in between triggers refreshPage. Example: Load
    /// for page A records A, and a further Load for A refreshes. The refresh resets the record to
    /// null, so the reload's own Load is stored rather than refreshing again.
    /// </summary>
    public void htmlWindow_Load(object sender, HtmlElementEventArgs e)
    {
      var document = iExplorerPageWindow.Document;

      if (document != null)
      {
        var url = document.Url != null ? document.Url.ToString() : "";

        if (url == previouslyDownloadedCompletelyUrl)
        {
          refreshPage();
          return;
        }

        previouslyDownloadedCompletelyUrl = url;
      }
    }

    /// <summary>
    /// Turns a page script error into a report. It goes to the plugin's own log when the page
    /// belongs to a behaviour hosted in an app domain, otherwise to debug output, and an error box
    /// appears only while debugging. Handled stops the browser showing its own script error dialog.
    /// </summary>
    void Window_Error(object sender, HtmlElementErrorEventArgs e)
    {
      string urlFormatted = e.Url.ToString() ?? "";
      string errorDetails = string.Format("Error occurred on line {0}:\r\n{1}\r\n", e.LineNumber, e.Description);

      string message = string.Format("A simulated application plugin encountered a problem. Please report this to the plugin developers.\r\n" +
      "\r\n" +
      "Plugin URL:\r\n" +
      "{0}\r\n" +
      "\r\n" +
      "Error details:\r\n" +
      "{1}", urlFormatted, errorDetails);

      IWebAppClientBehaviour webAppClientBehaviour;
      // Finds which behaviour owns the failing page by resolving the URL through its alias domain.
      var url = getAliasDomain(urlFormatted, out webAppClientBehaviour);

      var hostedWebAppClientBehaviourInAppDomain = webAppClientBehaviour as HostedWebAppClientBehaviourInAppDomain;

      if (hostedWebAppClientBehaviourInAppDomain != null)
      {
        hostedWebAppClientBehaviourInAppDomain.AvalanchePlugin.WriteLog(message);
      }
      else
      {
        Devel.DebugWriteLine(message);
      }

      if (Devel.IsDebugging)
      {
        Utilities.ShowError(message);
      }

      e.Handled = true;
    }

    public bool NavigationToolbarVisible
    {
      get { return navigationToolbarPanel.Visible; }
      set { navigationToolbarPanel.Visible = value; }
    }

    public bool MenuBarVisible
    {
      get { return mainMenuStrip.Visible; }
      set { mainMenuStrip.Visible = value; }
    }

    public bool StatusBarVisible
    {
      get { return iExplorerStatusStrip.Visible; }
      set { iExplorerStatusStrip.Visible = value; }
    }

    public object ActiveXInstance
    {
      get { return iExplorerPageWindow.ActiveXInstance; }
    }

    private void iExplorerPageWindow_OnKeyPressed(Keys keyData)
    {
      processKey(keyData);
    }

    protected override void Dispose(bool disposing)
    {
      // isStopped is raised before anything else so that late RegisterDomain or browse calls do
      // nothing.
      isStopped = true;

      if (scriptingProxy != null)
      {
        scriptingProxy.Dispose();
        scriptingProxy = null;
      }

      // Passing nulls disposes any hosted control and floating window before the form's components
      // go.
      updateWebPageControlPanel(null, null);

      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// A null list becomes an empty one so every later loop over behaviours still works. If two
    /// entries share a behaviour, the later one wins in the lookup dictionary.
    /// Initialise(IWindowedAppClientCapabilities) has to follow, since it sets appClient and
    /// initialises the behaviours in this list.
    /// </summary>
    public void Initialise(AppClientSystem appClientSystem, List<WebAppClientBehaviourData> appClientBehaviourData)
    {
      this.appClientSystem = appClientSystem;
      behaviours = appClientBehaviourData ?? new List<WebAppClientBehaviourData>(0);

      typePerWebAppClientBehaviourData = new Dictionary<IWebAppClientBehaviour, WebAppClientBehaviourData>();

      foreach (WebAppClientBehaviourData data in behaviours)
      {
        typePerWebAppClientBehaviourData[data.WebAppClientBehaviour] = data;
      }
    }

    /// <summary>
    /// Makes the parent browser's script window the opener of this page's window. It reads the
    /// private htmlWindow2 field of HtmlWindow by reflection to reach the underlying MSHTML
    /// windows. Nothing happens when no parent is set or either document is missing.
    /// </summary>
    private void setParentBrowser(WebBrowser parent)
    {
      if (parent != null && iExplorerPageWindow.Document != null)
      {
        HtmlWindow childWindow = iExplorerPageWindow.Document.Window;

        if (parent.Document != null)
        {
          HtmlWindow parentWindow = parent.Document.Window;

          FieldInfo fieldInfo = childWindow.GetType().GetField("htmlWindow2", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

          mshtml.IHTMLWindow2 childWindow2 = (mshtml.IHTMLWindow2)fieldInfo.GetValue(childWindow);

          mshtml.IHTMLWindow2 parentWindow2 = (mshtml.IHTMLWindow2)fieldInfo.GetValue(parentWindow);

          childWindow2.window.opener = parentWindow2.window.self;
        }
      }
    }

    private void initBehaviours()
    {
      foreach (WebAppClientBehaviourData data in behaviours)
      {
        data.WebAppClientBehaviour.Initialise(this);
      }
    }

    private void startBehaviours()
    {
      foreach (WebAppClientBehaviourData data in behaviours)
      {
        data.WebAppClientBehaviour.Start();
      }
    }

    /// <summary>
    /// The list is cleared after stopping, so later start, pause, resume, command and message calls
    /// reach no behaviour.
    /// </summary>
    private void stopBehaviours()
    {
      foreach (WebAppClientBehaviourData data in behaviours)
      {
        data.WebAppClientBehaviour.Stop();
      }

      behaviours.Clear();
    }

    private void pauseBehaviours()
    {
      foreach (WebAppClientBehaviourData data in behaviours)
      {
        data.WebAppClientBehaviour.Pause();
      }
    }

    private void resumeBehaviours()
    {
      foreach (WebAppClientBehaviourData data in behaviours)
      {
        data.WebAppClientBehaviour.Resume();
      }
    }

    /// <summary>
    /// Each behaviour receives the command even if an earlier one throws. Every failure is logged,
    /// and only the last exception is rethrown after the loop.
    /// </summary>
    private void executePluginCommandBehaviours(AppCommand command)
    {
      Exception toRethrow = null;

      foreach (WebAppClientBehaviourData data in behaviours)
      {
        try
        {
          data.WebAppClientBehaviour.ExecutePluginCommand(command);
        }
        catch (Exception ex)
        {
          Devel.CriticalWriteException(ex); // not critical, perhaps, but we do want to know about these failures
          toRethrow = ex;
        }
      }

      if (toRethrow != null)
      {
        throw toRethrow;
      }
    }

    private void handleAppStateChangedBehaviours(AppStateChange change)
    {
      foreach (WebAppClientBehaviourData data in behaviours)
      {
        data.WebAppClientBehaviour.HandleAppStateChanged(change);
      }
    }

    /// <summary>
    /// Parses a query string such as a=1&amp;b=2 into pairs. Segments without '=' are dropped, and
    /// only the text between the first and second '=' is kept as the value, so x=1=2 gives 1. A
    /// repeated key keeps its last value, and values are not URL-decoded here.
    /// </summary>
    private static Dictionary<String, String> parseKeyValueMethodForm(String data)
    {
      Dictionary<String, String> result = new Dictionary<String, String>();
      foreach (String line in data.Split('&'))
      {
        String[] splitLine = line.Split('=');
        if (splitLine.Length >= 2)
        {
          String key = splitLine[0];
          String value = splitLine[1];
          result[key] = value;
        }
      }
      return result;
    }

    /// <summary>
    /// Central routing for each navigation the browser begins. Script URLs, resource URLs and the
    /// one replacement navigation flagged by isNavigatingFromTemplate pass through untouched, and a
    /// mailto link is cancelled and turned into a compose window. Anything else is lowercased,
    /// checked for history, rewritten from file paths and handed to its owning behaviour.
    /// </summary>
    private void iExplorerPageWindow_StartNavigate(object sender, BrowserExtendedNavigatingEventArgs e)
    {
      //Navigating a frame announces navigation
      //of a page so we need to ignore out-of-page
      //navigation events

      String uri = getURI(e);

      if (uri.StartsWith("javascript:"))
        return;

      if (uri.StartsWith("res://"))
        return;

      // Set the flag to false
      if (isNavigatingFromTemplate)
      {
        // This event comes from the replacement address set in processDomainMappingToFileSystem,
        // which already points at served content, so it is not routed again.
        isNavigatingFromTemplate = false;
        return;
      }

      if (uri.StartsWith("mailto:"))
      {
        String mailToRemovedUri = uri.Substring("mailto:".Length);

        int lastIndex = mailToRemovedUri.Length - 1;
        int questionMarkIndex = mailToRemovedUri.IndexOf('?');

        if (questionMarkIndex != -1)
        {
          lastIndex = questionMarkIndex - 1;
        }

        string to = mailToRemovedUri.Substring(0, lastIndex + 1);
        string cc = "";
        string bcc = "";
        string subject = "";
        string body = "";

        if (questionMarkIndex != -1)
        {
          Dictionary<string, string> keyValues = parseKeyValueMethodForm(mailToRemovedUri.Substring(lastIndex + 2));

          foreach (KeyValuePair<String, String> pair in keyValues)
          {
            // Keys match case-insensitively, and unknown keys are ignored.
            switch (pair.Key.ToLower())
            {
              case "cc":
                cc = pair.Value;
                break;
              case "bcc":
                bcc = pair.Value;
                break;
              case "subject":
                subject = pair.Value;
                break;
              case "body":
                body = pair.Value;
                break;
            }
          }
        }

        // Only %20 and %0a/%0A are decoded, so Hi%20there becomes Hi there while other escapes
        // stay as they are.
        to = convertToFriendlyMessage(to);
        cc = convertToFriendlyMessage(cc);
        bcc = convertToFriendlyMessage(bcc);
        subject = convertToFriendlyMessage(subject);
        body = convertToFriendlyMessage(body);

        CommunicationContactInfo recipitent = new CommunicationContactInfo(CommunicationContactInfo.CommunicationContactType.Email, to);

        OpenNewEmailComposeWindow(new[] { recipitent }, subject, body, cc, bcc);

        // The browser never leaves the current page for a mailto link.
        e.Cancel = true;
        return;
      }

      // All later prefix comparisons use this lowercased form.
      uri = uri.ToLower();

      // Records only top-level, non-frame navigations that are not about:, javascript: or mhtml:
      // and are not the real address behind an alias. Frames and rewritten internal addresses
      // therefore stay out of back/forward. The decision is made before the file URL rewrite
      // below.
      bool isHistoryEntry = !isIgnoreURL(uri) &&
        e.Frame == null &&
        e.ChildFrame == false &&
        !isWebAlias(uri);

      uri = tryToConvertToHandledURI(uri);

      string domainName;
      // The owning behaviour gets the first chance to veto: setting Cancel in its BrowseEventArgs
      // stops the navigation before any mapping work.
      WebAppClientBehaviourData webAppClientBehaviourData = getWebAppClientBehaviour(uri, out domainName);

      if (webAppClientBehaviourData != null)
      {
        BrowseEventArgs args = new BrowseEventArgs(uri, e.PostDataInfo, e.GetDataInfo);
        webAppClientBehaviourData.WebAppClientBehaviour.HandleBrowseRequested(ref args);

        if (args.Cancel)
        {
          e.Cancel = true;
          return;
        }
      }

      bool isHandled = false;

      IWebAppClientBehaviour webClientBehaviour;
      string domainName2;

      // The same prefix lookup supplies the behaviour and the matched domain key that
      // processUserAction needs.
      WebAppClientBehaviourData behaviour = getWebAppClientBehaviour(uri, out domainName2);

      if (behaviour != null) // Handle Domain Mapping
      {
        webClientBehaviour = behaviour.WebAppClientBehaviour;

        try
        {
          // History is added only when processUserAction returns normally. A missing mapped file
          // is reported to the behaviour as page not found, and any other failure is shown to the
          // user; both cancel the navigation.
          this.processUserAction(e, webClientBehaviour, uri, e.ChildFrame, out isHandled, domainName2);

          if (isHistoryEntry)
            addToHistory(uri);
        }
        catch (FileNotFoundException ex)
        {
          webClientBehaviour.HandlePageNotFound(ex.Message);
          e.Cancel = true;
        }
        catch (Exception ex)
        {
          Utilities.ShowError(ex.Message);
          e.Cancel = true;
        }

        // Script error suppression follows the owning behaviour's setting for this page.
        iExplorerPageWindow.ScriptErrorsSuppressed = webClientBehaviour.ScriptErrorsSuppressed;
      }
      else
      {
        if (uri.Contains("sim://"))
        {
          handlePageNotFound("Can't browse to uri " + uri);
          e.Cancel = true;
        }
        else if (isHistoryEntry)
        {
          addToHistory(uri);
        }
      }

      // isHandled is true only when a BrowserExtensibility mapping produced a control. Every other
      // outcome removes any previously hosted control and its floating window.
      if (!isHandled)
        updateWebPageControlPanel(null, null);
    }

    /// <summary>
    /// new Uri throws UriFormatException when the text is not an absolute URI.
    /// </summary>
    private string rewriteURIToRightDomainIfNeeded(string uriString)
    {
      return rewriteURIToRightDomainIfNeeded(new Uri(uriString));
    }

    private string rewriteURIToRightDomainIfNeeded(Uri uri)
    {
      string result = getURIString(uri) ?? "";

      if (result.StartsWith("http://localhost"))
      {
        string authority = string.Format("{0}://{1}", uri.Scheme, uri.Authority);
        string aliasDomain = appClientSystem.GetDomainForRootURL(authority);

        if (!string.IsNullOrEmpty(aliasDomain))
        {
          string path = uri.PathAndQuery ?? "";

          result = string.Format("{0}/{1}", aliasDomain.TrimEnd('/'), path.TrimStart('/'));
        }
      }

      return result;
    }

    /// <summary>
    /// Decodes only spaces and line feeds: %0a becomes CRLF, so line%0anext gives two lines.
    /// </summary>
    private static string convertToFriendlyMessage(string subject)
    {
      subject = subject.Replace("%20", " ");

      subject = subject.Replace("%0a", "\r\n").Replace("%0A", "\r\n");

      return subject;
    }

    private string getURI(BrowserExtendedNavigatingEventArgs e)
    {
      return getURIString(e.Url);
    }

    /// <summary>
    /// AbsoluteUri throws for a relative Uri, so the text the Uri was built from is returned
    /// instead.
    /// </summary>
    private static String getURIString(Uri url)
    {
      try
      {
        return url.AbsoluteUri;
      }
      catch (Exception)
      {
      }

      return url.OriginalString;
    }

    private string tryToConvertToHandledURI(string uri)
    {
      if (uri.IndexOf("file://") != -1)
        uri = rewriteFileSystemURLToInternetURL(uri);

      return uri;
    }

    /// <summary>
    /// True when the URL already points at the real address behind an alias. That is the website
    /// root for a Website mapping, or the local web server URL for a LocalWebServer mapping. Such
    /// addresses are kept out of history.
    /// </summary>
    private bool isWebAlias(string uri)
    {
      // Check for Domain Mapping Websites
      foreach (KeyValuePair<String, DomainMapping> domainToDomainMappingPair in domainToDomainMapping)
      {
        string domain = domainToDomainMappingPair.Key;
        DomainMapping mappingToWebsite = domainToDomainMappingPair.Value;

        if (mappingToWebsite.DomainMappingType == DomainMappingType.Website)
        {
          if (!uri.StartsWith(mappingToWebsite.WebsiteURLPath))
          {
            continue;
          }

          return true;
        }
        else if (mappingToWebsite.DomainMappingType == DomainMappingType.LocalWebServer)
        {
          string webaliasUri = getWebsiteUriForLocalWebServerMapping(domain, mappingToWebsite).AbsoluteUri.ToLower();

          if (uri.StartsWith(webaliasUri))
          {
            return true;
          }
        }
      }

      return false;
    }

    private string rewriteWebsiteURLToInternetURL(string uri, string domain, DomainMapping domainMapping, IWebAppClientBehaviour behaviour)
    {
      if (domainMapping.DomainMappingType == DomainMappingType.Website)
        return uri.ToLower().Replace(domainMapping.WebsiteURLPath, domain);
      else if (domainMapping.DomainMappingType == DomainMappingType.LocalWebServer)
      {
        string webaliasUri = getWebsiteUriForLocalWebServerMapping(domain, domainMapping).AbsoluteUri.ToLower().TrimEnd('/');
        domain = domain.TrimEnd('/');

        return uri.ToLower().Replace(webaliasUri, domain);
      }

      throw new ArgumentOutOfRangeException();
    }

    /// <summary>
    /// Finds the first mapping, in dictionary order, whose real address prefixes the URL, and
    /// returns its domain key, the mapping and the owning behaviour. All three outputs are null
    /// when nothing matches. The URL is lowercased, but WebsiteURLPath is compared as stored.
    /// </summary>
    private bool isWebsiteHandled(string uri, out string domain, out DomainMapping mappingToWebsite, out IWebAppClientBehaviour behaviour)
    {
      uri = uri.ToLower();

      // Check for Domain Mapping Websites
      foreach (KeyValuePair<string, DomainMapping> domainToDomainMappingPair in domainToDomainMapping)
      {
        // Indexing throws KeyNotFoundException if a mapping exists without a provider;
        // RegisterDomain writes both together.
        IWebAppClientBehaviour preferredWebClientBehaviour = domainToProviders[domainToDomainMappingPair.Key];
        DomainMapping potentialMappingForWebsite = domainToDomainMappingPair.Value;

        if (potentialMappingForWebsite.DomainMappingType == DomainMappingType.Website)
        {
          if (!uri.StartsWith(potentialMappingForWebsite.WebsiteURLPath))
          {
            continue;
          }

          behaviour = preferredWebClientBehaviour;
          mappingToWebsite = potentialMappingForWebsite;
          domain = domainToDomainMappingPair.Key;
          return true;
        }
        else if (potentialMappingForWebsite.DomainMappingType == DomainMappingType.LocalWebServer)
        {
          Uri webaliasUri = getWebsiteUriForLocalWebServerMapping(domainToDomainMappingPair.Key, potentialMappingForWebsite);

          if (uri.StartsWith(webaliasUri.AbsoluteUri.ToLower()))
          {
            behaviour = preferredWebClientBehaviour;
            mappingToWebsite = potentialMappingForWebsite;
            domain = domainToDomainMappingPair.Key;
            return true;
          }
        }
      }

      behaviour = null;
      domain = null;
      mappingToWebsite = null;
      return false;
    }

    private Uri getWebsiteUriForLocalWebServerMapping(String domainName, DomainMapping mapping)
    {
      if (mapping.DomainMappingType != DomainMappingType.LocalWebServer)
      {
        Devel.DebuggerBreak();
        throw new ArgumentException();
      }

      IWebAppClientBehaviour behaviour = domainToProviders[domainName];
      string webServerUrl = appClientSystem.GetRootURLFor(behaviour);
      string relativeUrl = mapping.VirtualContentPath;

      return combineTwoUri(webServerUrl, relativeUrl);
    }

    /// <summary>
    /// Only breaks into an attached debugger; nothing is thrown.
    /// </summary>
    private void assertMappingToWebsite(DomainMapping mappingToWebsite)
    {
      DomainMappingType domainMappingType = mappingToWebsite.DomainMappingType;

      if (domainMappingType != DomainMappingType.Website && domainMappingType != DomainMappingType.LocalWebServer)
      {
        Devel.DebuggerBreak();
      }
    }

    /// <summary>
    /// Reports a failed navigation by asking the user's intentions for a Click Link action.
    /// Failures are logged and swallowed so navigation handling can go on.
    /// </summary>
    protected virtual void handlePageNotFound(String message)
    {
      try
      {
        AskIntentionsAndSubmitInteraction("Click Link");
      }
      catch (Exception ex)
      {
        Devel.CriticalWriteException(ex);
      }
    }

    private static bool isIgnoreURL(String uri)
    {
      return uri.StartsWith("mhtml:") || uri.StartsWith("javascript:") || uri.StartsWith("about:");
    }

    private string rewriteFileSystemURLToInternetURL(string fileSystemURL)
    {
      String uriFileSystem = fileSystemURL;

      int index = uriFileSystem.IndexOf("file://");

      if (index != -1)
      {
        uriFileSystem = uriFileSystem.Substring(index + "file://".Length);
      }

      uriFileSystem = uriFileSystem.TrimStart('/');
      uriFileSystem = uriFileSystem.Replace('/', '\\');

      uriFileSystem = uriFileSystem.Replace("%20", " ");
      uriFileSystem = uriFileSystem.ToLower();
      uriFileSystem = uriFileSystem.Replace("%3f", "?");

      if (String.IsNullOrEmpty(uriFileSystem))
      {
        // don't translate urls from file paths
        return fileSystemURL;
      }

      string result = fileSystemURL;

      // The scan of the mapping copy runs once per behaviour entry; with no behaviours, the URL
      // comes back unchanged.
      foreach (WebAppClientBehaviourData webAppClientBehaviourData in behaviours)
      {
        Dictionary<string, DomainMapping> temp;

        lock (sync)
        {
          temp = new Dictionary<string, DomainMapping>(domainToDomainMapping);
        }

        foreach (KeyValuePair<string, DomainMapping> domainMappingPair in temp)
        {
          DomainMapping domainMapping = domainMappingPair.Value;

          if (domainMapping.DomainMappingType == DomainMappingType.FileSystem)
          {
            string mappedFileSystemFolder = domainMapping.FileSystemPath;

            if (uriFileSystem.StartsWith(mappedFileSystemFolder.ToLower()))
            {
              String fileSystemPlugin = domainMappingPair.Key;

              fileSystemPlugin = fileSystemPlugin.TrimEnd('/');

              // After a match the working path is shortened, so later passes compare against the
              // remaining text.
              uriFileSystem = uriFileSystem.Substring(mappedFileSystemFolder.Length);
              string internetAddress = uriFileSystem.Replace('\\', '/').TrimStart('/');
              result = String.Format("{0}/{1}", fileSystemPlugin, internetAddress);
            }
          }
        }
      }

      return result;
    }

    private void processUserAction(BrowserExtendedNavigatingEventArgs e, IWebAppClientBehaviour webClientBehaviour, String uri, bool isChildFrame, out bool useWebpageControl, string domainName)
    {
      uri = uri.ToLower();
      useWebpageControl = false;

      // Resolved before existingGetData and existingPostData are overwritten below, so an empty
      // request reuses the previous page's data.
      Dictionary<String, String> current_get_data = getServerRequestData(e.GetDataInfo, existingGetData);
      Dictionary<String, String> current_post_data = getServerRequestData(e.PostDataInfo, existingPostData);

      string temp_uri = uri.Replace("%3f", "?");
      int q_marker_index = temp_uri.IndexOf('?');

      if (q_marker_index != -1)
        temp_uri = temp_uri.Substring(0, q_marker_index); // read until query string kick-in

      DomainMapping domain_mapping_for_domain = getDomainMappingForDomain(temp_uri);

      // Track get/post data if we are processing the main iframe
      if (!isChildFrame)
      {
        existingGetData = e.GetDataInfo;
        existingPostData = e.PostDataInfo;
      }

      // Handle Domain Mapping Requests
      FloatingContentWindow currentFloatingContentWindow = null;
      // These locals shadow the fields of the same names; the fields change only in
      // updateWebPageControlPanel at the end.
      WebPageControlBase currentWebPageControl = null;

      if (domain_mapping_for_domain.DomainMappingType == DomainMappingType.FileSystem)
      {
        processDomainMappingToFileSystem(e, temp_uri, domain_mapping_for_domain, current_post_data, current_get_data, webClientBehaviour, isChildFrame);
      }
      else if (domain_mapping_for_domain.DomainMappingType == DomainMappingType.Website)
      {
        String relativeResource = getResourceRelativeLocation(temp_uri, false).Replace("\\", "/");
        String rootWebsiteAddress = domain_mapping_for_domain.WebsiteURLPath.Replace("\\", "/");

        string newAddress = string.Format("{0}/{1}", rootWebsiteAddress, relativeResource).Replace("\\", "/");
        e.NavigateURLReplacement(newAddress);
      }
      else if (domain_mapping_for_domain.DomainMappingType == DomainMappingType.BrowserExtensibility)
      {
        // BrowserExtensibility: the plugin's factory builds a user control for the relative path
        // instead of loading a page, so the navigation is cancelled in every case. If
        // initialisation throws, the control is disposed and nothing is shown.
        string relativeResource = getResourceRelativeLocation(temp_uri, false).Replace("\\", "/");

        var userControlFactory = (HostedWebAppUserControlFactoryInAppDomain)domain_mapping_for_domain.UserControlFactory;
        currentWebPageControl = userControlFactory.CreateControl(relativeResource, e.GetDataInfo, e.PostDataInfo);

        try
        {
          if (currentWebPageControl != null)
          {
            currentWebPageControl.WebAppClientCapabilities = this;

            currentWebPageControl.Initialise(webClientBehaviour, e.GetDataInfo, e.PostDataInfo);
            currentWebPageControl.AutoSize = true;
            currentWebPageControl.Location = new Point(0, 0);

            currentFloatingContentWindow = userControlFactory.CreateFloatingContentWindow();

            useWebpageControl = true;
          }
        }
        catch (Exception ex)
        {
          Devel.CriticalWriteException(ex);

          if (currentWebPageControl != null)
          {
            currentWebPageControl.Dispose();
            currentWebPageControl = null;
          }
        }

        e.Cancel = true;
      }
      else if (domain_mapping_for_domain.DomainMappingType == DomainMappingType.LocalWebServer)
      {
        string webaliasUri = getWebsiteUriForLocalWebServerMapping(domainName, domain_mapping_for_domain).AbsoluteUri.ToLower();
        var newURI = temp_uri.Replace(domainName.ToLower(), webaliasUri);
        newURI = newURI.Replace("//", "/").Replace("http:/", "http://").ToLower();

        if (newURI.TrimEnd('/') == webaliasUri.TrimEnd('/'))
        {
          newURI = newURI.TrimEnd('/') + "/" + "index.html";
        }

        e.NavigateURLReplacement(newURI);
      }

      updateWebPageControlPanel(currentFloatingContentWindow, currentWebPageControl);
    }

    private static Uri combineTwoUri(String baseURL, String relativeURL)
    {
      return new Uri(new Uri(baseURL), relativeURL);
    }

    /// <summary>
    /// Distance from the form's top-left corner to the page panel's top-left corner on screen. With
    /// the panel at screen (108, 180) and the form at (100, 100), it is (8, 80). It becomes the
    /// floating window's Offset.
    /// </summary>
    private Point floatWindowContentOffset
    {
      get
      {
        Point clientPoint = webPageControlPanel.PointToScreen(Point.Empty);
        Point clientLocation = Location;

        return new Point(clientPoint.X - clientLocation.X, clientPoint.Y - clientLocation.Y);
      }
    }

    /// <summary>
    /// Swaps the hosted page control. The old floating window and control are disposed first, and
    /// the control is detached from its parent before disposal. A new control that does not fill
    /// its parent is undocked and gives its background colour to the floating window. A non-null
    /// control expects a non-null floating window, as processUserAction supplies; passing nulls
    /// just clears and hides the panel.
    /// </summary>
    private void updateWebPageControlPanel(FloatingContentWindow newFloatingContentWindow, WebPageControlBase newWebpageControl)
    {
      webPageControlPanel.Visible = (newWebpageControl != null);

      if (currentFloatingContentWindow != null)
      {
        currentFloatingContentWindow.Dispose();
        currentFloatingContentWindow = null;
      }

      if (currentWebPageControl != null)
      {
        currentWebPageControl.Parent = null;
        currentWebPageControl.Dispose();
        currentWebPageControl = null;
      }

      currentFloatingContentWindow = newFloatingContentWindow;
      currentWebPageControl = newWebpageControl;

      if (currentWebPageControl != null)
      {
        if (currentWebPageControl.Dock != DockStyle.Fill)
        {
          currentWebPageControl.Dock = DockStyle.None;

          currentFloatingContentWindow.BackColor = currentWebPageControl.BackColor;
        }

        currentWebPageControl.Parent = currentFloatingContentWindow;
      }

      if (currentFloatingContentWindow != null)
      {
        currentFloatingContentWindow.Offset = floatWindowContentOffset;
        currentFloatingContentWindow.TargetForm = this;
      }
    }

    /// <summary>
    /// If a .template file sits beside the requested file, it is rendered with the request data and
    /// written over the file first, so page.html.template produces page.html. The file must then
    /// exist, or FileNotFoundException is thrown and StartNavigate reports page not found. For the
    /// main frame, the navigation is replaced by the folder's alias address when one exists,
    /// otherwise by the file path itself.
    /// </summary>
    private void processDomainMappingToFileSystem(BrowserExtendedNavigatingEventArgs e, string temp_uri, DomainMapping domain_mapping_for_domain, Dictionary<string, string> current_post_data, Dictionary<string, string> current_get_data, IWebAppClientBehaviour webClientBehaviour, bool isChildFrame)
    {
      string relative_path_to_content_directory = getResourceRelativePathToContentDirectory(domain_mapping_for_domain.FileSystemPath, temp_uri);

      string relative_path_to_content_template_directory = relative_path_to_content_directory + ".template";

      if (File.Exists(relative_path_to_content_template_directory))
      {
        readFromFile(relative_path_to_content_template_directory);
        string substituted_template_file_contents = performSubstitution(relative_path_to_content_template_directory, current_post_data, current_get_data, webClientBehaviour);
        writeToFile(substituted_template_file_contents, relative_path_to_content_directory);
      }

      if (!File.Exists(relative_path_to_content_directory))
        throw new FileNotFoundException(relative_path_to_content_directory + " not found.");

      // It is the main iframe
      if (!isChildFrame)
      {
        string aliasDomain = appClientSystem.GetRootURLForFileSystem(domain_mapping_for_domain.FileSystemPath);

        if (!String.IsNullOrEmpty(aliasDomain))
        {
          string resourceLocation = getResourceRelativeLocation(temp_uri, true);
          string newAddress = string.Format("{0}/{1}", aliasDomain.TrimEnd('/'), resourceLocation.TrimStart('/'));

          // The flag is set before replacing, so the StartNavigate raised by the replacement is
          // skipped.
          isNavigatingFromTemplate = true;
          e.NavigateURLReplacement(newAddress);
        }
        else
        {
          isNavigatingFromTemplate = true;
          e.NavigateURLReplacement(relative_path_to_content_directory);
        }
      }
    }

    /// <summary>
    /// A behaviour hosted in a plugin app domain uses its plugin's substitutor; any other behaviour
    /// uses the built-in one. The behaviour must also implement ITemplateInfoSource, or the cast
    /// throws InvalidCastException.
    /// </summary>
    private string performSubstitution(string templateLocation, Dictionary<String, String> current_post_data, Dictionary<String, String> current_get_data, IWebAppClientBehaviour webClientBehaviour)
    {
      var hostedWebAppClientBehaviours = webClientBehaviour as HostedWebAppClientBehaviourInAppDomain;

      ITemplateSubstitutor templateSubstitutor;

      if (hostedWebAppClientBehaviours != null)
      {
        templateSubstitutor = hostedWebAppClientBehaviours.AvalanchePlugin.WebAppTemplateSubstitutor;

        var hostedObject = templateSubstitutor as SponsoredMarshalByRefObject;

        // Sponsor this with our Sponsor, as it doesn't implement IDisposable, and is not easy to do that
        if (hostedObject != null)
          hostedObject.Sponsor = appClientSystem;
      }
      else
      {
        templateSubstitutor = avalancheInternalSubstitutor;
      }

      return templateSubstitutor.Parse(templateLocation, current_post_data, current_get_data, (ITemplateInfoSource)webClientBehaviour);
    }

    /// <summary>
    /// Returns the first mapping, in dictionary order, whose lowercased key prefixes the URL, or
    /// null when none does.
    /// </summary>
    private DomainMapping getDomainMappingForDomain(string url)
    {
      url = url.ToLower();

      Dictionary<string, DomainMapping> temp;

      lock (sync)
      {
        temp = new Dictionary<string, DomainMapping>(domainToDomainMapping);
      }

      foreach (KeyValuePair<string, DomainMapping> domainMappingPair in temp)
      {
        String fileSystemPlugin = domainMappingPair.Key.ToLower();
        DomainMapping domainMapping = domainMappingPair.Value;

        if (url.StartsWith(fileSystemPlugin))
        {
          return domainMapping;
        }
      }
      return null;
    }

    /// <summary>
    /// Falls back to stored data only when the new request carries none. Current {} with existing
    /// {id=5} returns {id=5}, while current {id=6} returns {id=6}. A null existing dictionary
    /// returns current, and current must not be null.
    /// </summary>
    private static Dictionary<String, String> getServerRequestData(Dictionary<String, String> current_data, Dictionary<String, String> existing_data)
    {
      //data hasn't changed (get is empty, post is empty)
      bool isLocationChange = current_data.Count == 0;

      if (existing_data != null)
      {
        bool isExistingData = existing_data.Count > 0;

        if (isLocationChange && isExistingData)
          return existing_data;
      }

      return current_data;
    }

    private void writeToFile(String input, String targetFile)
    {
      FileStream fs = null;
      try
      {
        // FileMode.Create replaces any existing content of the file.
        fs = new FileStream(targetFile, FileMode.Create);
        StreamWriter sw = new StreamWriter(fs);
        sw.Write(input);
        sw.Flush();
      }
      finally
      {
        if (fs != null)
          fs.Close();
      }
    }

    private string readFromFile(string filePath)
    {
      StreamReader reader = new StreamReader(File.OpenRead(filePath));
      string contents = reader.ReadToEnd();
      reader.Close();

      return contents;
    }

    /// <summary>
    /// Matches the lowercased URL against each registered domain as a prefix and returns the first
    /// one whose behaviour was registered in Initialise; domainName receives the key as stored.
    /// When several domains prefix the URL, dictionary enumeration order decides.
    /// </summary>
    private WebAppClientBehaviourData getWebAppClientBehaviour(string fullURL, out string domainName)
    {
      fullURL = fullURL.ToLower();

      Dictionary<string, IWebAppClientBehaviour> temp;

      lock (sync)
      {
        temp = new Dictionary<string, IWebAppClientBehaviour>(domainToProviders);
      }

      foreach (KeyValuePair<string, IWebAppClientBehaviour> domainToProviderPair in temp)
      {
        string domain = domainToProviderPair.Key;

        if (fullURL.StartsWith(domain.ToLower()))
        {
          IWebAppClientBehaviour targetObject = domainToProviderPair.Value;

          if (typePerWebAppClientBehaviourData.ContainsKey(targetObject))
          {
            domainName = domain;
            return typePerWebAppClientBehaviourData[targetObject];
          }
        }
      }

      domainName = null;
      return null;
    }

    public IBrowserCapabilities OpenBrowserWindow(String startupURL)
    {
      return appClientSystem.OpenNewBrowserWindow(iExplorerPageWindow, startupURL);
    }

    public IBrowserCapabilities OpenProcedureDocument(String procedureName)
    {
      return appClient.OpenProcedureDocument(procedureName);
    }

    #region IAppClientCapabilities Members

    public IPluginStorage SharedStorage
    {
      get { return appClient.SharedStorage; }
    }

    #endregion

    #region IWebAppClientCapabilities Members

    /// <summary>
    /// A null mapping removes the domain from both dictionaries. Otherwise both entries are set,
    /// replacing any earlier registration under that name. The app client system is told in either
    /// case while the lock is still held, and calls after Dispose are ignored.
    /// </summary>
    public void RegisterDomain(String domainName, DomainMapping domainMapping, IWebAppClientBehaviour webAppClientBehaviour)
    {
      if (isStopped)
        return;

      lock (sync)
      {
        if (domainMapping != null)
        {
          domainToDomainMapping[domainName] = domainMapping;
          domainToProviders[domainName] = webAppClientBehaviour;
        }
        else
        {
          domainToDomainMapping.Remove(domainName);
          domainToProviders.Remove(domainName);
        }

        appClientSystem.HandleDomainMappingRegistered(appClient, domainName, domainMapping, webAppClientBehaviour);
      }
    }

    public void Browse(String uri)
    {
      browse(uri, String.Empty, true);
    }

    public void Browse(String uri, String targetFrame)
    {
      browse(uri, targetFrame, true);
    }

    void browse(AppDetails appDetails)
    {
      browse(appDetails.StartupURL, String.Empty, true);
    }

    #endregion

    /// <summary>
    /// A forward navigation drops the stored get and post data so the next request does not reuse
    /// them; back and refresh pass false and keep them.
    /// </summary>
    private void browse(String uri, String targetFrame, bool is_forward)
    {
      if (isStopped)
        return;

      if (is_forward)
      {
        existingGetData = null;
        existingPostData = null;
      }

      browseRequest(uri, targetFrame);
    }

    protected void browseToHomeWebsite()
    {
      browse(HomeWebsite, String.Empty, true);
    }

    public String HomeWebsite
    {
      get { return homeWebsite; }
      set { homeWebsite = value; }
    }

    private void BrowserAppWindowBase_Load(object sender, EventArgs e)
    {
      // Exposes the scripting proxy to page script as window.external once the form has loaded.
      iExplorerPageWindow.ObjectForScripting = scriptingProxy;
    }

    private void browseRequest(String urlString, String targetFrame)
    {
      // Clearing the Load record makes the first Load after this navigation get stored instead of
      // triggering a refresh.
      previouslyDownloadedCompletelyUrl = null;

      iExplorerPageWindow.Navigate(urlString, targetFrame);
    }

    private void homeButton_Click(object sender, EventArgs e)
    {
      browse(HomeWebsite, String.Empty, true);
    }

    private void backButton_Click(object sender, EventArgs e)
    {
      NavigateBack();
    }

    /// <summary>
    /// Expects siteNavigationIndex to be at least 1; updateGUI disables the back button otherwise.
    /// isFromBackForwardEvent stops the addToHistory raised by this navigation from adding or
    /// truncating.
    /// </summary>
    void NavigateBack()
    {
      isFromBackForwardEvent = true;

      siteNavigationIndex--;

      browse(urlHistory[siteNavigationIndex], String.Empty, false);
      updateGUI();
    }

    private void forwardButton_Click(object sender, EventArgs e)
    {
      NavigateForward();
    }

    /// <summary>
    /// Expects an entry after the current index; updateGUI disables the forward button otherwise.
    /// </summary>
    void NavigateForward()
    {
      isFromBackForwardEvent = true;

      siteNavigationIndex++;
      browse(urlHistory[siteNavigationIndex], String.Empty, true);
      updateGUI();
    }

    /// <summary>
    /// With 3 entries at index 1, both buttons are enabled; at index 2 only back is. The address
    /// box shows the current entry mapped back to its alias domain.
    /// </summary>
    private void updateGUI()
    {
      backButton.Enabled = (0 < siteNavigationIndex);
      forwardButton.Enabled = (siteNavigationIndex < urlHistory.Count - 1);

      if (0 <= siteNavigationIndex && siteNavigationIndex < urlHistory.Count)
      {
        string aliasDomain = getAliasDomain(urlHistory[siteNavigationIndex]);

        urlComboBox.Text = rewriteURIToRightDomainIfNeeded(aliasDomain);
      }
    }

    private String getAliasDomain(String websiteURL)
    {
      IWebAppClientBehaviour webAppClientBehaviour;

      return getAliasDomain(websiteURL, out webAppClientBehaviour);
    }

    private String getAliasDomain(String websiteURL, out IWebAppClientBehaviour behaviour)
    {
      websiteURL = websiteURL.ToLower().Replace("\\", "/").Replace("//", "/").Replace(":/", "://");

      string domain;
      DomainMapping mappingToWebsite;

      if (isWebsiteHandled(websiteURL, out domain, out mappingToWebsite, out behaviour))
      {
        assertMappingToWebsite(mappingToWebsite);

        return rewriteWebsiteURLToInternetURL(websiteURL, domain, mappingToWebsite, behaviour);
      }

      return websiteURL;
    }

    /// <summary>
    /// A new entry after going back drops the forward entries: history [A, B, C] at index 0 plus D
    /// gives [A, D] at index 1. Back and forward navigations leave the list unchanged and only
    /// reset the flag.
    /// </summary>
    private void addToHistory(String url)
    {
      if (!isFromBackForwardEvent)
      {
        if (0 <= siteNavigationIndex && siteNavigationIndex < urlHistory.Count - 1)
        {
          urlHistory.RemoveRange(siteNavigationIndex + 1, urlHistory.Count - siteNavigationIndex - 1);
        }

        urlHistory.Add(rewriteURIToRightDomainIfNeeded(url));

        siteNavigationIndex = urlHistory.Count - 1;
      }

      isFromBackForwardEvent = false;

      updateGUI();
    }

    /// <summary>
    /// Return browses to the typed text, and Escape restores the current address. Down moves into
    /// the suggestion list when it shows items. Any other key refreshes the suggestions.
    /// </summary>
    private void urlComboBox_KeyUp(object sender, KeyEventArgs e)
    {
      if (e.KeyCode == Keys.Return)
      {
        browse(urlComboBox.Text, "", true);
      }
      else if (e.KeyCode == Keys.Escape)
      {
        cancelCurrentUrlEdit();
      }
      else if (e.KeyCode == Keys.Down && popupResultsList.Visible && popupResultsList.Items.Count > 0)
      {
        popupResultsList.Focus();
        popupResultsList.SelectedIndex = 0;
      }
      else
        updateSearchUI();
    }

    private void cancelCurrentUrlEdit()
    {
      popupResultsList.Hide();
      updateGUI();
      urlComboBox.Focus();
      urlComboBox.SelectAll();
    }

    /// <summary>
    /// Return opens the selected app's startup URL. Up on the first item returns to the address box
    /// with the caret at the end.
    /// </summary>
    private void popupResultsList_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.KeyCode == Keys.Return)
      {
        object selectedItem = popupResultsList.SelectedItem;
        if (selectedItem != null && selectedItem is AppDetails)
        {
          browse(selectedItem as AppDetails);
          iExplorerPageWindow.Focus();
          closePopupResultsIfOutsideUrlEditingUI();
        }
      }
      else if (e.KeyCode == Keys.Escape)
      {
        cancelCurrentUrlEdit();
      }
      else if (e.KeyCode == Keys.Up && popupResultsList.SelectedIndex == 0)
      {
        urlComboBox.Focus();
        urlComboBox.Select(urlComboBox.Text.Length, 0);
      }
    }

    private void urlComboBox_Leave(object sender, EventArgs e)
    {
      // The popup closes only when neither the address box nor the list has focus, so moving
      // between the two keeps it open.
      GuiThreadInvoker.CallSafely(this, this.closePopupResultsIfOutsideUrlEditingUI);
    }

    private void popupResultsList_Leave(object sender, EventArgs e)
    {
      GuiThreadInvoker.CallSafely(this, this.closePopupResultsIfOutsideUrlEditingUI);
    }

    private void closePopupResultsIfOutsideUrlEditingUI()
    {
      if (!this.urlComboBox.Focused && !popupResultsList.Focused)
        popupResultsList.Hide();
    }

    /// <summary>
    /// Owner-draws each suggestion in its row. The 16x16 icon sits 4 px in and 4 px down, and the
    /// bold app name starts 28 px from the left edge. '- ' plus the startup URL follows right after
    /// the measured width of the name.
    /// </summary>
    private void popupResultsList_DrawItem(object sender, DrawItemEventArgs e)
    {
      if (e.Index >= 0 && e.Index < popupResultsList.Items.Count)
      {
        object item = popupResultsList.Items[e.Index];

        if (item is AppDetails)
        {
          AppDetails appDetails = item as AppDetails;

          Image icon = appDetails.AppIcon;
          Graphics g = e.Graphics;
          Rectangle bounds = e.Bounds;

          bool isSelected = (e.State & DrawItemState.Selected) != 0;
          g.FillRectangle(isSelected ? Brushes.LightSkyBlue : Brushes.White, e.Bounds);

          int leftPadding = 4;
          int iconAndTextPadding = 8;
          int iconHeight = 16;

          g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

          g.DrawImage(icon, new Rectangle(bounds.Left + leftPadding, bounds.Top + 4, iconHeight, iconHeight));

          int textBoldWidth = (int)(g.MeasureString(appDetails.AppMenuName, ClientFonts.Tahoma_10pt_Bold).Width);

          g.DrawString(appDetails.AppMenuName, ClientFonts.Tahoma_10pt_Bold, Brushes.CornflowerBlue, bounds.Left + leftPadding + iconHeight + iconAndTextPadding, bounds.Top + 4);

          int urlPosition = e.Bounds.Left + leftPadding + iconHeight + iconAndTextPadding + textBoldWidth;

          g.DrawString("- " + appDetails.StartupURL, ClientFonts.Tahoma_10pt, Brushes.DimGray, urlPosition, e.Bounds.Top + 4);
        }
      }
    }

    /// <summary>
    /// Supplies the plain text 'name - url' wherever the list formats an item as text.
    /// </summary>
    private void popupResultsList_Format(object sender, ListControlConvertEventArgs e)
    {
      if (e.ListItem is AppDetails)
      {
        AppDetails appDetails = e.ListItem as AppDetails;
        e.Value = String.Format("{0} - {1}", appDetails.AppMenuName, appDetails.StartupURL);
      }
    }

    /// <summary>
    /// Lists each normally started app whose name or startup URL contains the typed text; empty
    /// text matches all such apps. The list shows one row more than the matches, capped at 20 rows.
    /// With ItemHeight 26, 3 matches give 104 px and 30 matches give 520 px.
    /// </summary>
    private void updateSearchUI()
    {
      List<AppDetails> matchingApps = new List<AppDetails>();

      string searchText = urlComboBox.Text.Trim().ToLower();

      foreach (AppDetails details in appClientSystem.PluginGroup.SupportedAppClients)
      {
        if (details.StartupType == AppStartUpType.Normal && isSearchMatched(details, searchText))
        {
          matchingApps.Add(details);
        }
      }

      if (matchingApps.Count > 0)
      {
        popupResultsList.BeginUpdate();

        popupResultsList.Items.Clear();

        foreach (AppDetails app in matchingApps)
        {
          popupResultsList.Items.Add(app);
        }

        popupResultsList.Height = popupResultsList.ItemHeight * (Math.Min(20, matchingApps.Count + 1));
        popupResultsList.Show();
        popupResultsList.BringToFront();
        popupResultsList.EndUpdate();
      }
      else
      {
        popupResultsList.Hide();
      }
    }

    private bool isSearchMatched(AppDetails app, string searchText)
    {
      searchText = searchText.Trim().ToLower();

      return app.AppName.ToLower().Contains(searchText) || app.StartupURL.ToLower().Contains(searchText);
    }

    private void stopLoadingButton_Click(object sender, EventArgs e)
    {
      iExplorerPageWindow.Stop();
    }

    private void reloadButton_Click(object sender, EventArgs e)
    {
      refreshPage();
    }

    private void goButtonClick(object sender, EventArgs e)
    {
      browse(urlComboBox.Text, "", true);
    }

    private static string getResourceRelativePathToContentDirectory(String rootFileSystemAbsolutePath, String url)
    {
      String resourcePath = getResourceRelativeLocation(url, true);
      rootFileSystemAbsolutePath = rootFileSystemAbsolutePath.TrimEnd('\\');

      return convertToFriendlyMessage(string.Format("{0}\\{1}", rootFileSystemAbsolutePath, resourcePath));
    }

    private static string getResourceRelativeLocation(string url, bool appendIndexHtml)
    {
      var uri = new Uri(url);

      string resourcePath = uri.AbsolutePath;

      if (appendIndexHtml && !resourcePath.EndsWith(".html") && resourcePath.EndsWith("/"))
        resourcePath += "index.html";

      resourcePath = resourcePath.Replace("/", "\\");

      resourcePath = resourcePath.TrimStart('\\');
      return resourcePath;
    }

    #region IAppClientBehaviour Members

    /// <summary>
    /// Routes a page script call to the behaviour whose AppName equals webAppName exactly; returns
    /// null when none matches.
    /// </summary>
    public object AvalancheScriptCall(string webAppName, string methodName, params object[] arguments)
    {
      WebAppClientBehaviourData targetBehaviour = getWebBehaviourData(webAppName);

      if (targetBehaviour != null)
      {
        return targetBehaviour.WebAppClientBehaviour.HandleWebScriptCall(methodName, arguments);
      }

      return null;
    }

    private WebAppClientBehaviourData getWebBehaviourData(string name)
    {
      foreach (WebAppClientBehaviourData data in behaviours)
      {
        if (data.AppDetails.AppName == name)
        {
          return data;
        }
      }

      return null;
    }

    /// <summary>
    /// Must follow Initialise(AppClientSystem, ...) so behaviours is set. Each behaviour is
    /// initialised with this window as its capabilities.
    /// </summary>
    public void Initialise(IWindowedAppClientCapabilities windowedAppClientCapabilities)
    {
      appClient = (AppClient)windowedAppClientCapabilities;
      initBehaviours();
    }

    public AppDetails AppDetails
    {
      // Created on first use with a new GUID in its name, so each window instance gets its own
      // identity.
      get
      {
        if (appDetails == null)
          appDetails = AppDetails.CreateWindowsAppDetails("Browser " + Guid.NewGuid(), "Avalanche Browser", null);

        return appDetails;
      }
    }

    public void Start()
    {
      startBehaviours();
    }

    public void Stop()
    {
      stopBehaviours();
    }

    public void Pause()
    {
      pauseBehaviours();
    }

    public void Resume()
    {
      resumeBehaviours();
    }

    public override void HandleAppStateChanged(AppStateChange change)
    {
      handleAppStateChangedBehaviours(change);
    }

    public void ExecutePluginCommand(AppCommand command)
    {
      executePluginCommandBehaviours(command);
    }

    /// <summary>
    /// handled is passed by reference, so each behaviour sees what earlier ones set, and every
    /// behaviour is still called.
    /// </summary>
    public void HandleIncomingEmail(EmailDetails details, ref bool handled)
    {
      foreach (WebAppClientBehaviourData data in behaviours)
      {
        data.WebAppClientBehaviour.HandleIncomingEmail(details, ref handled);
      }
    }

    public void HandleIncomingTextMessage(TextMessageDetails details, ref bool handled)
    {
      foreach (WebAppClientBehaviourData data in behaviours)
      {
        data.WebAppClientBehaviour.HandleIncomingTextMessage(details, ref handled);
      }
    }

    public void HandlePhoneStateChanged(CallDetails details, PhoneState phoneState)
    {
      foreach (WebAppClientBehaviourData data in behaviours)
      {
        data.WebAppClientBehaviour.HandleIncomingPhoneCall(details, phoneState);
      }
    }

    #endregion

    #region IAppClientCapabilities Members

    public IAppWindow MainWindow
    {
      get { return this; }
    }

    #endregion

    #region ICoreAppClientCapabilities Members

    public StartMenuDetails StartMenuDetails
    {
      get { return appClient.StartMenuDetails; }
    }

    public string UserLogin
    {
      get { return appClient.UserLogin; }
    }

    public Set<String> PeopleInvolved
    {
      get { return appClient.PeopleInvolved; }
    }

    public DateTime ScenarioTime
    {
      get { return appClient.ScenarioTime; }
    }

    public UserInfo GetUserInfo(string login)
    {
      return appClient.GetUserInfo(login);
    }

    public void OpenNewEmailComposeWindow(CommunicationContactInfo[] recipients, string subject, string bodyText)
    {
      appClient.OpenNewEmailComposeWindow(recipients, subject, bodyText);
    }

    public void OpenNewEmailComposeWindow(CommunicationContactInfo[] recipients, string subject, string bodyText, string cc, string bcc)
    {
      appClient.OpenNewEmailComposeWindow(recipients, subject, bodyText, cc, bcc);
    }

    public void OpenNewTextMessageComposeWindow(CommunicationContactInfo[] recipients, string messageText)
    {
      appClient.OpenNewTextMessageComposeWindow(recipients, messageText);
    }

    public void RequestPhoneCallDial(CommunicationContactInfo recipient)
    {
      appClient.RequestPhoneCallDial(recipient);
    }

    public DialogResult MessageBoxShow(string text, string caption)
    {
      return appClient.MessageBoxShow(text, caption);
    }

    public DialogResult MessageBoxShow(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
    {
      return appClient.MessageBoxShow(text, caption, buttons, icon, defaultButton);
    }

    public void LogUserInteraction(AppDetails appDetails, String synopsis, ActionSignificance significance)
    {
      appClient.SendInternalUserInteraction(appDetails, new AppInteraction(synopsis, significance));
    }

    public void LogUserInteraction(AppDetails appDetails, String synopsis, Dictionary<String, Object> details, ActionSignificance significance)
    {
      appClient.SendInternalUserInteraction(appDetails, new AppInteraction(synopsis, details, significance));
    }

    public void LogApplicationActivity(AppDetails appDetails, string synopsis, ActionSignificance significance)
    {
      appClient.SendInternalUserInteraction(appDetails, new AppInteraction(synopsis, significance));
    }

    public void LogApplicationActivity(AppDetails appDetails, string synopsis, Dictionary<string, object> details, ActionSignificance significance)
    {
      appClient.SendInternalUserInteraction(appDetails, new AppInteraction(synopsis, details, significance));
    }

    public IPluginStorage GetLocalStorage(AppDetails appDetails)
    {
      return appClient.GetLocalStorageForAppDetails(appDetails);
    }

    /// <summary>
    /// Opens the dialog, then wraps it in ModalDialogData, which disables this window until the
    /// dialog closes. The dialog must be a HostedAppWindowInAppDomain, or the cast there throws.
    /// </summary>
    public void ShowModalDialogOnBrowser(IAppWindow modalDialog, Action<IAppWindow> callback)
    {
      lock (appClientSystem)
      {
        appClient.OpenWindow(modalDialog, true);
        modalDialogs[modalDialog.UniqueWindowId] = new ModalDialogData(modalDialog, this);
      }
    }

    public void AskIntentionsAndSubmitInteraction(String action)
    {
      appClient.AskIntentionsAndSubmitInteraction(action);
    }

    public void AskIntentionsAndSubmitInteraction(String action, ActionSignificance significance)
    {
      appClient.AskIntentionsAndSubmitInteraction(action, significance);
    }

    public IAppCommandResult SendAppCommandFromThisApp(AppCommand appCommand)
    {
      return appClient.SendAppCommandFromThisApp(appCommand);
    }

    public IAppCommandResult SendAppCommandFromUser(AppCommand appCommand)
    {
      return appClient.SendAppCommandFromUser(appCommand);
    }

    public byte[] SendAppCommandFromThisAppCore(AppCommand appCommand)
    {
      return appClient.SendAppCommandFromThisAppCore(appCommand);
    }

    public byte[] SendAppCommandFromUserCore(AppCommand appCommand)
    {
      return appClient.SendAppCommandFromUserCore(appCommand);
    }

    public void ShowDialog(IAppWindow window, IAppWindow parent, Action<IAppWindow> callback)
    {
      appClient.ShowDialog(window, parent, callback);
    }

    public void OpenWindow(IAppWindow window)
    {
      appClient.OpenWindow(window);
    }

    public void OpenWindow(IAppWindow window, bool showWindowImmediately)
    {
      appClient.OpenWindow(window, showWindowImmediately);
    }

    public void StartApp(AppDetails appDetails)
    {
      appClient.StartApp(appDetails);
    }

    public IPhoneController PhoneController
    {
      get { return appClient.PhoneController; }
    }

    #endregion


    #region IAppClientBehaviourCapabilities Members


    public IBrowserCapabilities BrowserCapabilities
    {
      get { return browserCapabilities; }
    }

    #endregion

    #region IWebAppClientCapabilities Members

    /// <summary>
    /// Reports the current page under its alias: a file URL is first rewritten to its mapped
    /// domain, then a real website or local server address is mapped back. The result is empty when
    /// nothing is loaded.
    /// </summary>
    public string ActiveLocationURL
    {
      get
      {
        if (iExplorerPageWindow.Url == null)
        {
          return "";
        }

        var activeURL = iExplorerPageWindow.Url.AbsoluteUri;
        var icUriCurrent = tryToConvertToHandledURI(activeURL);

        return getAliasDomain(icUriCurrent);
      }
    }

    public WebBrowser ParentBrowserWindow
    {
      get { return parentBrowserWindow; }
      set { parentBrowserWindow = value; }
    }

    #endregion

    /// <summary>
    /// Reloads the aliased current address the way back does, keeping the stored get and post data.
    /// Clearing the Load record stops the reload from triggering another refresh.
    /// </summary>
    private void refreshPage()
    {
      previouslyDownloadedCompletelyUrl = null;

      string activeURL = ActiveLocationURL;

      browse(activeURL, null, false);
    }

    /// <summary>
    /// F5 is handled here for the form, and through OnKeyPressed for keys pressed inside the page.
    /// </summary>
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
      if (processKey(keyData))
        return true;

      return base.ProcessCmdKey(ref msg, keyData);
    }

    private bool processKey(Keys keyData)
    {
      if (keyData == Keys.F5)
      {
        refreshPage();
        return true;
      }

      return false;
    }

    private void exitSubMenuItem_Click(object sender, EventArgs e)
    {
      this.Close();
    }

    /// <summary>
    /// The stop and reload buttons share one position, so only the enabled stop button shows on top
    /// of the reload button.
    /// </summary>
    private void stopLoadingButton_EnabledChanged(object sender, EventArgs e)
    {
      stopLoadingButton.Visible = stopLoadingButton.Enabled;
    }

    /// <summary>
    /// Hooked to the text box's MouseUp in the constructor; selecting through CallSafely keeps the
    /// whole address selected after the click.
    /// </summary>
    private void urlComboBox_GotFocus(object sender, EventArgs eventArgs)
    {
      GuiThreadInvoker.CallSafely(this, urlComboBox.SelectAll);
    }
  }
}

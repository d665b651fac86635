/*
 * Wraps the host's capability objects for plugin code running in a separate AppDomain. Each class
 * is a SponsoredMarshalByRefObject that forwards calls to an inner capability object, and any
 * capability, storage, window or behaviour object it hands out or passes on is wrapped in another
 * of these hosted classes. Constructors store the remoting sponsor and, where the inner object is
 * sponsored too, give it the same one, so the whole chain shares one sponsor. Each wrapper also
 * carries its HostedAvalanchePluginInAppDomain, which it passes on to the wrappers it creates and
 * which HostedPluginStorage uses to log exceptions. Getters that return capabilities build a new
 * wrapper on every call.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Windows;
using R3.Avalanche.Plugin.Plugin;
using R3.Avalanche.Types;
using System.Drawing;
using R3.Avalanche.Core;
using R3.Avalanche.PluginLoader;
using System.Windows;
using R3.Avalanche.Utils;
using System.Windows.Forms;

namespace R3.Avalanche.Plugin.Loader
{
    /// <summary>
    /// Forwards browser window properties, scripts and navigation unchanged to the inner
    /// IBrowserCapabilities.
    /// </summary>
    public class HostedBrowserCapabilities : SponsoredMarshalByRefObject, IBrowserCapabilities
    {
        private HostedAvalanchePluginInAppDomain custom;
        private IBrowserCapabilities browserCapabilities;

        public HostedBrowserCapabilities(System.Runtime.Remoting.Lifetime.ISponsor sponsor, HostedAvalanchePluginInAppDomain custom, IBrowserCapabilities browserCapabilities)
        {
            this.Sponsor = sponsor;
            this.custom = custom;
            this.browserCapabilities = browserCapabilities;

            // Only an inner SponsoredMarshalByRefObject receives the sponsor; any other inner
            // object is left as it is.
            SponsoredMarshalByRefObject p = browserCapabilities as SponsoredMarshalByRefObject;
            if (p != null)
                p.Sponsor = sponsor;
        }

        #region IBrowserCapabilities Members

        public string ActiveLocationURL
        {
            get { return browserCapabilities.ActiveLocationURL; }
        }

        public string WindowTitle
        {
            get
            {
                return browserCapabilities.WindowTitle;
            }
            set
            {
                browserCapabilities.WindowTitle = value;
            }
        }

        public System.Drawing.Point WindowLocation
        {
            get
            {
                return browserCapabilities.WindowLocation;
            }
            set
            {
                browserCapabilities.WindowLocation = value;
            }
        }

        public System.Drawing.Size WindowSize
        {
            get
            {
                return browserCapabilities.WindowSize;
            }
            set
            {
                browserCapabilities.WindowSize = value;
            }
        }

        public bool IsResizable
        {
            get
            {
                return browserCapabilities.IsResizable;
            }
            set
            {
                browserCapabilities.IsResizable = value;
            }
        }

        public bool NavigationToolbarVisible
        {
            get
            {
                return browserCapabilities.NavigationToolbarVisible;
            }
            set
            {
                browserCapabilities.NavigationToolbarVisible = value;
            }
        }

        public bool MenuBarVisible
        {
            get
            {
                return browserCapabilities.MenuBarVisible;
            }
            set
            {
                browserCapabilities.MenuBarVisible = value;
            }
        }

        public bool StatusBarVisible
        {
            get
            {
                return browserCapabilities.StatusBarVisible;
            }
            set
            {
                browserCapabilities.StatusBarVisible = value;
            }
        }

        public void InvokeScript(string scriptName, params object[] args)
        {
            browserCapabilities.InvokeScript(scriptName, args);
        }

        public void NavigateBack()
        {
            browserCapabilities.NavigateBack();
        }

        public void NavigateForward()
        {
            browserCapabilities.NavigateForward();
        }

        /// <summary>
        /// A new hosted wrapper on each access; the inner value must be an
        /// IInternalWebAppClientCapabilities, or the cast throws InvalidCastException.
        /// </summary>
        public IWebAppClientCapabilities WebAppClientCapabilities
        {
            get
            {
                return new HostedWebAppClientCapabilities(Sponsor, (IInternalWebAppClientCapabilities)browserCapabilities.WebAppClientCapabilities, custom);
            }
        }

        public object BrowserActiveXInstance
        {
            get { return browserCapabilities.BrowserActiveXInstance; }
        }


        #endregion
    }

    /// <summary>
    /// Stands in for a plugin's own user-control factory when RegisterDomain registers a
    /// user-control mapping.
    /// </summary>
    public class HostedWebAppUserControlFactoryInAppDomain : SponsoredMarshalByRefObject, IWebAppUserControlFactory
    {
        private HostedAvalanchePluginInAppDomain avalancheCustom;
        private IWebAppUserControlFactory webAppUserControlFactory;
      
        public HostedWebAppUserControlFactoryInAppDomain(System.Runtime.Remoting.Lifetime.ISponsor sponsor, HostedAvalanchePluginInAppDomain avalancheCustom, IWebAppUserControlFactory webAppUserControlFactory)
        {
            Sponsor = sponsor;
            this.webAppUserControlFactory = webAppUserControlFactory;
            this.avalancheCustom = avalancheCustom;
        }

        #region IWebAppUserControlFactory Members

        /// <summary>
        /// The window is created here; only CreateControl goes to the wrapped factory.
        /// </summary>
        public FloatingContentWindow CreateFloatingContentWindow()
        {
            return new FloatingContentWindow();
        }

        /// <summary>
        /// The control from the wrapped factory is returned without a wrapper.
        /// </summary>
        public Avalanche.Plugin.Plugin.WebPageControlBase CreateControl(string url, Dictionary<string, string> getData, Dictionary<string, string> postData)
        {
            WebPageControlBase x = webAppUserControlFactory.CreateControl(url, getData, postData);

            return x;
        }

        #endregion
    }

    /// <summary>
    /// Gives plugins named synchronized dictionaries, lists and objects, held by the host's
    /// IInternalPluginStorage.
    /// </summary>
    public class HostedPluginStorage : SponsoredMarshalByRefObject, IPluginStorage
    {
        private IInternalPluginStorage storage;
        private HostedAvalanchePluginInAppDomain custom;
        /// <summary>
        /// Guards getStorageValue. It belongs to this instance only, and each LocalStorage,
        /// SharedStorage or GetLocalStorage call builds a new HostedPluginStorage with its own
        /// lock.
        /// </summary>
        private object storageAcquisitionLock = new object();

        public HostedPluginStorage(System.Runtime.Remoting.Lifetime.ISponsor sponsor, HostedAvalanchePluginInAppDomain custom, IInternalPluginStorage storage)
        {
            Sponsor = sponsor;

            SponsoredMarshalByRefObject p = storage as SponsoredMarshalByRefObject;
            if (p != null) p.Sponsor = sponsor;

            this.custom = custom;
            this.storage = storage;
        }

        /// <summary>
        /// Each typed getter asks getStorageValue for the matching concrete Storage class and
        /// returns it through its interface.
        /// </summary>
        public IStorageDictionary<T1, T2> GetStorageDictionary<T1, T2>(string storageName)
        {
            return (getStorageValue<Avalanche.Apps.Base.StorageDictionary<T1, T2>>(storageName));
        }

        public IStorageList<T> GetStorageList<T>(string storageName)
        {
            return (getStorageValue<Avalanche.Apps.Base.StorageList<T>>(storageName));
        }

        public IStorageObject<T> GetStorageObject<T>(string storageName)
        {
            return (getStorageValue<Avalanche.Apps.Base.StorageObject<T>>(storageName));
        }

        /// <summary>
        /// Sends the requested type, serialized by SerializeUtils, to the storage, which returns a
        /// wrapper for the name. If the wrapper is not yet initialised, a value of the type named
        /// by the wrapper's own TypeBytes is created and initialised against it. That value also
        /// gets its exception event routed to the plugin log and receives this sponsor. The
        /// wrapper's InternalSyncValue is what gets returned, not the local value. The lock stops
        /// two threads on this instance from initialising the same wrapper twice.
        /// </summary>
        private T getStorageValue<T>(string storageName) where T : IInternalSyncValue, new()
        {
            lock (storageAcquisitionLock)
            {
                //    get storage and wrapper
                ISharedObjectWrapper wrapper = storage.GetStorageWrapper(storageName, SerializeUtils.ToByteArray(typeof(T)));
                if (!wrapper.IsInitialised)
                {
                    T value = (T)Activator.CreateInstance((Type)SerializeUtils.FromByteArray(wrapper.TypeBytes));
                    value.Initialise(storageName, wrapper);
                    value.OnUnhandledExceptionOccurred += new Action<string>(InternalSyncValue_OnUnhandledExceptionOccurred);

                    SponsoredMarshalByRefObject p = value as SponsoredMarshalByRefObject;
                    if (p != null)
                        p.Sponsor = Sponsor;
                }
                return (T)wrapper.InternalSyncValue;
            }
        }

        /// <summary>
        /// Forwards unhandled exceptions reported by storage values to the hosting plugin's
        /// LogException.
        /// </summary>
        void InternalSyncValue_OnUnhandledExceptionOccurred(string errorMessage)
        {
            custom.LogException(errorMessage);
        }
    }

    /// <summary>
    /// The windowed-app variant: HostedAppCapabilities supplies the shared members, and this class
    /// adds local storage and logging, forwarded to the windowed capabilities.
    /// </summary>
    public class HostedAppClientCapabilities : HostedAppCapabilities, IWindowedAppClientCapabilities
    {
        private IInternalWindowedAppClientCapabilities windowedAppClientCapabilities;
        private HostedAvalanchePluginInAppDomain appCustom;

        public HostedAppClientCapabilities(System.Runtime.Remoting.Lifetime.ISponsor sponsor, IInternalWindowedAppClientCapabilities windowedAppCapabilities, HostedAvalanchePluginInAppDomain custom)
            : base(sponsor, windowedAppCapabilities, custom)
        {
            this.appCustom = custom;
            this.windowedAppClientCapabilities = windowedAppCapabilities;
        }

        #region IWindowedAppClientCapabilities Members

        /// <summary>
        /// A new HostedPluginStorage on every access, built over the inner LocalStorage cast to
        /// IInternalPluginStorage.
        /// </summary>
        public IPluginStorage LocalStorage
        {
            get
            {
                return new HostedPluginStorage(Sponsor, appCustom, (IInternalPluginStorage)windowedAppClientCapabilities.LocalStorage);
            }
        }

        #endregion

        #region IAppClientCapabilities Members

        public void LogUserInteraction(string synopsis, ActionSignificance significance)
        {
            this.windowedAppClientCapabilities.LogUserInteraction(synopsis, significance);
        }

        public void LogUserInteraction(string synopsis, Dictionary<string, object> details, ActionSignificance significance)
        {
            this.windowedAppClientCapabilities.LogUserInteraction(synopsis, details, significance);
        }

        public void LogApplicationActivity(string synopsis, ActionSignificance significance)
        {
            this.windowedAppClientCapabilities.LogApplicationActivity(synopsis, significance);
        }

        public void LogApplicationActivity(string synopsis, Dictionary<string, object> details, ActionSignificance significance)
        {
            this.windowedAppClientCapabilities.LogApplicationActivity(synopsis, details, significance);
        }
        #endregion
    }

    /// <summary>
    /// The web-app variant: adds domain registration, browsing, per-app logging and storage, and
    /// modal dialogs on the browser, wrapping what it passes to or gets back from the inner
    /// capabilities.
    /// </summary>
    public class HostedWebAppClientCapabilities : HostedAppCapabilities, IWebAppClientCapabilities
    {
        private IInternalWebAppClientCapabilities webAppCapabilities;
        private HostedAvalanchePluginInAppDomain avalancheCustom;

        public HostedWebAppClientCapabilities(System.Runtime.Remoting.Lifetime.ISponsor sponsor, IInternalWebAppClientCapabilities appCapabilities, HostedAvalanchePluginInAppDomain custom)
            : base(sponsor, appCapabilities, custom)
        {
            this.avalancheCustom = custom;
            this.webAppCapabilities = appCapabilities;

            // The base constructor has already sponsored a SponsoredMarshalByRefObject; a
            // ManagedForm also receives the sponsor here.
            ManagedForm form = appCapabilities as ManagedForm;
            if (form != null)
                form.Sponsor = sponsor;
        }

        #region IWebAppClientCapabilities Members

        /// <summary>
        /// A user-control mapping is rebuilt around a hosted factory that wraps the plugin's
        /// factory, and other mapping types pass through unchanged. The behaviour is always
        /// wrapped. The mapping and the behaviour both receive this sponsor before the inner
        /// RegisterDomain sees them.
        /// </summary>
        public void RegisterDomain(string domainName, DomainMapping domainMapping, IWebAppClientBehaviour webAppClientBehaviour)
        {
            if (domainMapping.DomainMappingType == DomainMappingType.UserControl)
            {
                domainMapping = DomainMapping.CreateMappingToUserControl(new HostedWebAppUserControlFactoryInAppDomain(Sponsor, avalancheCustom, domainMapping.UserControlFactory));
            }

            HostedWebAppClientBehaviourInAppDomain remoteWebAppButtonBehaviour = new HostedWebAppClientBehaviourInAppDomain(webAppClientBehaviour, avalancheCustom);
            domainMapping.Sponsor = Sponsor;
            remoteWebAppButtonBehaviour.Sponsor = Sponsor;
            webAppCapabilities.RegisterDomain(domainName, domainMapping, remoteWebAppButtonBehaviour);
        }

        public void Browse(string url)
        {
            webAppCapabilities.Browse(url);
        }

        public void Browse(string url, string targetFrame)
        {
            webAppCapabilities.Browse(url, targetFrame);
        }

        public void LogUserInteraction(AppDetails appDetails, string synopsis, ActionSignificance significance)
        {
            webAppCapabilities.LogUserInteraction(appDetails, synopsis, significance);
        }

        public void LogUserInteraction(AppDetails appDetails, string synopsis, Dictionary<string, object> details, ActionSignificance significance)
        {
            webAppCapabilities.LogUserInteraction(appDetails, synopsis, details, significance);
        }

        public void LogApplicationActivity(AppDetails appDetails, string synopsis, ActionSignificance significance)
        {
            webAppCapabilities.LogApplicationActivity(appDetails, synopsis, significance);
        }

        public void LogApplicationActivity(AppDetails appDetails, string synopsis, Dictionary<string, object> details, ActionSignificance significance)
        {
            webAppCapabilities.LogApplicationActivity(appDetails, synopsis, details, significance);
        }

        /// <summary>
        /// Wraps the per-app storage from the inner capabilities in a new HostedPluginStorage.
        /// </summary>
        public IPluginStorage GetLocalStorage(AppDetails appDetails) {
            var s = (IInternalPluginStorage)webAppCapabilities.GetLocalStorage(appDetails);
            return new HostedPluginStorage(Sponsor, avalancheCustom, s);
        }

        /// <summary>
        /// The callback travels inside the HostedAppWindowInAppDomain wrapper, so the inner call
        /// gets null as its own callback.
        /// </summary>
        public void ShowModalDialogOnBrowser(IAppWindow modalDialog, Action<IAppWindow> callback)
        {
            var a = new HostedAppWindowInAppDomain(Sponsor, modalDialog, avalancheCustom, callback);
            webAppCapabilities.ShowModalDialogOnBrowser(a, null);
        }

        #endregion

        #region IWebAppClientCapabilities Members


        public IBrowserCapabilities BrowserCapabilities
        {
            get
            {
                return new HostedBrowserCapabilities(Sponsor, avalancheCustom, webAppCapabilities.BrowserCapabilities);
            }
        }
        #endregion
    }

    /// <summary>
    /// The base for both hosted client-capability classes. It forwards user info, messaging,
    /// dialogs, windows and app commands to an IInternalAppClientCapabilities, and wraps any
    /// window, browser capabilities or storage that crosses over.
    /// </summary>
    public abstract class HostedAppCapabilities : SponsoredMarshalByRefObject, IAppClientCapabilities
    {
        private IInternalAppClientCapabilities appClientCapabilities;
        private HostedAvalanchePluginInAppDomain custom;

        public HostedAppCapabilities(System.Runtime.Remoting.Lifetime.ISponsor sponsor, IInternalAppClientCapabilities appClientCapabilities, HostedAvalanchePluginInAppDomain custom)
        {
            Sponsor = sponsor;
            this.custom = custom;
            this.appClientCapabilities = appClientCapabilities;

            SponsoredMarshalByRefObject p = appClientCapabilities as SponsoredMarshalByRefObject;
            if (p != null)
                p.Sponsor = sponsor;
        }

        #region IAppClientCapabilities Members

        public StartMenuDetails StartMenuDetails
        {
            get { return appClientCapabilities.StartMenuDetails; }
        }

        public string UserLogin
        {
            get { return appClientCapabilities.UserLogin; }
        }

        public Set<string> PeopleInvolved
        {
            get { return appClientCapabilities.PeopleInvolved; }
        }

        public DateTime ScenarioTime
        {
            get { return appClientCapabilities.ScenarioTime; }
        }

        public UserInfo GetUserInfo(string login)
        {
            return appClientCapabilities.GetUserInfo(login);
        }

        public void OpenNewEmailComposeWindow(CommunicationContactInfo[] recipients, string subject, string bodyText)
        {
            appClientCapabilities.OpenNewEmailComposeWindow(recipients, subject, bodyText);
        }

        public void OpenNewEmailComposeWindow(CommunicationContactInfo[] recipients, string subject, string bodyText, string cc, string bcc)
        {
            appClientCapabilities.OpenNewEmailComposeWindow(recipients, subject, bodyText, cc, bcc);
        }

        public void OpenNewTextMessageComposeWindow(CommunicationContactInfo[] recipients, string messageText)
        {
            appClientCapabilities.OpenNewTextMessageComposeWindow(recipients, messageText);
        }

        public void RequestPhoneCallDial(CommunicationContactInfo recipient)
        {
            appClientCapabilities.RequestPhoneCallDial(recipient);
        }

        public DialogResult MessageBoxShow(string text, string caption)
        {
            return appClientCapabilities.MessageBoxShow(text, caption);
        }

        public DialogResult MessageBoxShow(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            return appClientCapabilities.MessageBoxShow(text, caption, buttons, icon, defaultButton);
        }

        public void AskIntentionsAndSubmitInteraction(string action)
        {
            appClientCapabilities.AskIntentionsAndSubmitInteraction(action);
        }

        public void AskIntentionsAndSubmitInteraction(string action, ActionSignificance significance)
        {
            appClientCapabilities.AskIntentionsAndSubmitInteraction(action, significance);
        }

        /// <summary>
        /// App command results come back from the inner Core methods as byte arrays and are
        /// deserialized here into IAppCommandResult; SendAppCommandFromUser does the same.
        /// </summary>
        public IAppCommandResult SendAppCommandFromThisApp(AppCommand appCommand)
        {
            return (IAppCommandResult)SerializeUtils.FromByteArray(appClientCapabilities.SendAppCommandFromThisAppCore(appCommand));
        }

        public IAppCommandResult SendAppCommandFromUser(AppCommand appCommand)
        {
            return (IAppCommandResult)SerializeUtils.FromByteArray(appClientCapabilities.SendAppCommandFromUserCore(appCommand));
        }

        /// <summary>
        /// Registers the wrapped window with the host without showing it (showWindowImmediately
        /// false), then shows it modally through FormUtils. Window and parent are cast with "as
        /// Form", so values that are not Forms arrive as null. The callback receives the original
        /// window, not the wrapper.
        /// </summary>
        public void ShowDialog(IAppWindow window, IAppWindow parent, Action<IAppWindow> callback)
        {
            appClientCapabilities.OpenWindow(new HostedAppWindowInAppDomain(Sponsor, window, custom), false);
            FormUtils.ShowModalDialog(window as Form, parent as Form, (form) => callback.Invoke(window));
        }


        /// <summary>
        /// Each OpenWindow overload wraps the window in a new HostedAppWindowInAppDomain before the
        /// host sees it.
        /// </summary>
        public void OpenWindow(IAppWindow window)
        {
            appClientCapabilities.OpenWindow(new HostedAppWindowInAppDomain(Sponsor, window, custom));
        }

        public void OpenWindow(IAppWindow window, bool showWindowImmediately)
        {
            appClientCapabilities.OpenWindow(new HostedAppWindowInAppDomain(Sponsor, window, custom), showWindowImmediately);
        }

        public void StartApp(AppDetails appDetails)
        {
            appClientCapabilities.StartApp(appDetails);
        }

        /// <summary>
        /// Returns a controller for the phone apps installed on the simulator for this plugin
        /// </summary>
        public IPhoneController PhoneController
        {
            // The inner controller is returned as it is, without a wrapper; it receives this
            // sponsor only if it is a SponsoredMarshalByRefObject.
            get
            {
                IPhoneController phoneController = appClientCapabilities.PhoneController;
                SponsoredMarshalByRefObject p = phoneController as SponsoredMarshalByRefObject;
                if (p != null) p.Sponsor = Sponsor;

                return phoneController;
            }
        }

        public IBrowserCapabilities OpenBrowserWindow(string startupURL)
        {
            var s = appClientCapabilities.OpenBrowserWindow(startupURL);
            return new HostedBrowserCapabilities(Sponsor, custom, s);
        }


        /// <summary>
        /// A null result from the host is returned as null rather than wrapped.
        /// </summary>
        public IBrowserCapabilities OpenProcedureDocument(string procedureName)
        {
            var b = appClientCapabilities.OpenProcedureDocument(procedureName);
            if (b == null) return null;
            return new HostedBrowserCapabilities(Sponsor, custom, b);
        }

        /// <summary>
        /// Built like LocalStorage: a new HostedPluginStorage per access over the inner storage
        /// cast to IInternalPluginStorage.
        /// </summary>
        public IPluginStorage SharedStorage
        {
            get {
                return new HostedPluginStorage(Sponsor, custom, (IInternalPluginStorage)appClientCapabilities.SharedStorage);
            }
        }
        #endregion
    }
}

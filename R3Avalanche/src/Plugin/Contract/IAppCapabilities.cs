using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using R3.Avalanche.Core;
using R3.Avalanche.Plugin.Plugin;
using R3.Avalanche.PluginLoader;
using R3.Avalanche.Types;

namespace R3.Avalanche.Plugin
{
    /// <summary>
    /// What the host offers every plugin app, on the client and on the server.
    /// </summary>
    public interface IAppCommonCapabilities
    {
        DateTime ScenarioTime { get; }
        Set<string> PeopleInvolved { get; }
        UserInfo GetUserInfo(string login);
        IPluginStorage SharedStorage { get; }
    }

    /// <summary>
    /// What the host offers a plugin's app server.
    /// </summary>
    public interface IAppServerCapabilities : IAppCommonCapabilities
    {
        IPluginStorage LocalStorage { get; }
        void FireAppStateChanged(AppStateChange change);
    }

    /// <summary>
    /// What the host offers a plugin app on the client.
    /// </summary>
    public interface IAppClientCapabilities : IAppCommonCapabilities
    {
        StartMenuDetails StartMenuDetails { get; }
        string UserLogin { get; }

        void OpenNewEmailComposeWindow(CommunicationContactInfo[] recipients, string subject, string bodyText);
        void OpenNewEmailComposeWindow(CommunicationContactInfo[] recipients, string subject, string bodyText, string cc, string bcc);
        void OpenNewTextMessageComposeWindow(CommunicationContactInfo[] recipients, string messageText);
        void RequestPhoneCallDial(CommunicationContactInfo recipient);

        DialogResult MessageBoxShow(string text, string caption);
        DialogResult MessageBoxShow(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton);

        void AskIntentionsAndSubmitInteraction(string action);
        void AskIntentionsAndSubmitInteraction(string action, ActionSignificance significance);

        IAppCommandResult SendAppCommandFromThisApp(AppCommand appCommand);
        IAppCommandResult SendAppCommandFromUser(AppCommand appCommand);

        void ShowDialog(IAppWindow window, IAppWindow parent, Action<IAppWindow> callback);
        void OpenWindow(IAppWindow window);
        void OpenWindow(IAppWindow window, bool showWindowImmediately);
        void StartApp(AppDetails appDetails);

        IPhoneController PhoneController { get; }

        IBrowserCapabilities OpenBrowserWindow(string startupURL);

        /// <summary>
        /// Null when no procedure document of that name is opened.
        /// </summary>
        IBrowserCapabilities OpenProcedureDocument(string procedureName);
    }

    /// <summary>
    /// What the host offers a windowed plugin app.
    /// </summary>
    public interface IWindowedAppClientCapabilities : IAppClientCapabilities
    {
        IPluginStorage LocalStorage { get; }

        void LogUserInteraction(string synopsis, ActionSignificance significance);
        void LogUserInteraction(string synopsis, Dictionary<string, object> details, ActionSignificance significance);
        void LogApplicationActivity(string synopsis, ActionSignificance significance);
        void LogApplicationActivity(string synopsis, Dictionary<string, object> details, ActionSignificance significance);
    }

    /// <summary>
    /// What the in-sim browser offers a web plugin app.
    /// </summary>
    public interface IWebAppClientCapabilities : IAppClientCapabilities
    {
        void RegisterDomain(string domainName, DomainMapping domainMapping, IWebAppClientBehaviour webAppClientBehaviour);
        void Browse(string url);
        void Browse(string url, string targetFrame);

        void LogUserInteraction(AppDetails appDetails, string synopsis, ActionSignificance significance);
        void LogUserInteraction(AppDetails appDetails, string synopsis, Dictionary<string, object> details, ActionSignificance significance);
        void LogApplicationActivity(AppDetails appDetails, string synopsis, ActionSignificance significance);
        void LogApplicationActivity(AppDetails appDetails, string synopsis, Dictionary<string, object> details, ActionSignificance significance);

        IPluginStorage GetLocalStorage(AppDetails appDetails);
        void ShowModalDialogOnBrowser(IAppWindow modalDialog, Action<IAppWindow> callback);
        IBrowserCapabilities BrowserCapabilities { get; }
    }

    /// <summary>
    /// A browser window as a plugin sees it.
    /// </summary>
    public interface IBrowserCapabilities
    {
        string ActiveLocationURL { get; }
        string WindowTitle { get; set; }
        Point WindowLocation { get; set; }
        Size WindowSize { get; set; }
        bool IsResizable { get; set; }
        bool NavigationToolbarVisible { get; set; }
        bool MenuBarVisible { get; set; }
        bool StatusBarVisible { get; set; }

        void InvokeScript(string scriptName, params object[] args);
        void NavigateBack();
        void NavigateForward();

        IWebAppClientCapabilities WebAppClientCapabilities { get; }
        object BrowserActiveXInstance { get; }
    }

    /// <summary>
    /// Creates the control that draws a page of a domain mapped to a user control.
    /// </summary>
    public interface IWebAppUserControlFactory
    {
        WebPageControlBase CreateControl(string url, Dictionary<string, string> getData, Dictionary<string, string> postData);
        FloatingContentWindow CreateFloatingContentWindow();
    }

    /// <summary>
    /// The phone apps installed on the simulator for a plugin.
    /// </summary>
    public interface IPhoneController
    {
    }
}

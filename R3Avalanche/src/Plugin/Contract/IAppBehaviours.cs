using System.Collections.Generic;
using R3.Avalanche.Core;
using R3.Avalanche.Types;

namespace R3.Avalanche.Plugin
{
    /// <summary>
    /// The client side of a windowed plugin app.
    /// </summary>
    public interface IAppClientBehaviour
    {
        void Initialise(IWindowedAppClientCapabilities windowedAppClientCapabilities);
        IAppWindow MainWindow { get; }

        void Start();
        void Stop();
        void Pause();
        void Resume();

        void HandleAppStateChanged(AppStateChange change);
        void ExecutePluginCommand(AppCommand command);
        void HandleIncomingEmail(EmailDetails details, ref bool handled);
        void HandleIncomingTextMessage(TextMessageDetails details, ref bool handled);
        void HandlePhoneStateChanged(CallDetails details, PhoneState phoneState);
    }

    /// <summary>
    /// The client side of a plugin app shown in the in-sim browser.
    /// </summary>
    public interface IWebAppClientBehaviour
    {
        void Initialise(IWebAppClientCapabilities webCapabilities);

        void Start();
        void Stop();
        void Pause();
        void Resume();

        void HandleAppStateChanged(AppStateChange change);
        void ExecutePluginCommand(AppCommand command);
        void HandleIncomingEmail(EmailDetails details, ref bool handled);
        void HandleIncomingTextMessage(TextMessageDetails details, ref bool handled);
        void HandleIncomingPhoneCall(CallDetails details, PhoneState phoneState);

        void HandleBrowseRequested(ref BrowseEventArgs args);
        void HandlePageNotFound(string errorMessage);
        object HandleWebScriptCall(string methodName, params object[] arguments);
        bool ScriptErrorsSuppressed { get; }
    }

    /// <summary>
    /// The server side of a plugin app: processes app commands and evaluates app conditions.
    /// </summary>
    public interface IAppServerBehaviour
    {
        void Startup(IAppServerCapabilities capabilities);
        void Shutdown();

        void ProcessAppCommand(AppCommand command, AppCommandResultsHolder results);
        InfoTreeNodeCollection GetAssessableStateInfo();

        /// <summary>
        /// Returns false when the condition is not one of this server's; otherwise result holds
        /// whether it is met.
        /// </summary>
        bool EvaluateCondition(AppCondition condition, ref bool result);
    }

    /// <summary>
    /// The variables and functions a web app offers to its page templates.
    /// </summary>
    public interface ITemplateInfoSource
    {
        string[] GetVariableNames();
        object GetVariableValue(string variableName);
        object Call(string functionName, Dictionary<string, string> postData, Dictionary<string, string> getData, object[] args);
    }

    /// <summary>
    /// Fills a page template from a template information source and gives the resulting text.
    /// </summary>
    public interface ITemplateSubstitutor
    {
        string Parse(string templateLocation, Dictionary<string, string> postData, Dictionary<string, string> getData, ITemplateInfoSource source);
    }

    public delegate void AppStateChangeHandler(AppStateChange change);
}

/*
 * Supplies a small plugin for the plugin-hosting tests. NoticeboardPlugin advertises the app
 * server id "Noticeboard", a single "Post" command and a web app. It creates behaviours only for
 * the exact names "Noticeboard" and "Noticeboard Web" and returns null for anything else.
 * NoticeboardServer keeps the capabilities it is given at Startup. For each Post it appends the
 * text to the shared "notices" list and returns the new count along with the current AppDomain's
 * friendly name, so a test can tell where the command ran. NoticeboardWebApp answers one template
 * variable and one function, and NoticesPosted carries the command result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using R3.Avalanche.Plugin;
using R3.Avalanche.Types;

namespace R3Avalanche.Tests.Plugin
{
    /// <summary>
    /// The plugin that the plugin-hosting tests load from this test assembly: one app server, a
    /// noticeboard that posts each "Post" command's text to the shared storage list "notices".
    /// </summary>
    public class NoticeboardPlugin : IAvalanchePlugin
    {
        /// <summary>
        /// Fixed identity strings, with no icon.
        /// </summary>
        public string PluginId { get { return "Noticeboard Plugin"; } }
        public string PluginAuthor { get { return "Tests"; } }
        public string PluginVersion { get { return "1.0"; } }
        public Image PluginIcon { get { return null; } }
        public void Startup() { }
        public void Shutdown() { }
        /// <summary>
        /// Empty arrays rather than null: the plugin offers no app clients and no conditions.
        /// </summary>
        public AppDetails[] SupportedAppClients { get { return new AppDetails[0]; } }
        public string[] SupportedAppServerIds { get { return new[] { "Noticeboard" }; } }
        public AppConditionInfo[] SupportedAppConditions { get { return new AppConditionInfo[0]; } }
        public AppCommandInfo[] SupportedAppCommands { get { return new[] { PostCommand }; } }

        /// <summary>
        /// Each read builds a fresh AppCommandInfo with one string parameter, "text", whose default
        /// value is empty.
        /// </summary>
        public static AppCommandInfo PostCommand
        {
            get
            {
                var info = new AppCommandInfo("Post");
                info.AddStringParameter("text", "", "What to post");
                return info;
            }
        }

        /// <summary>
        /// Consistent with the empty SupportedAppClients, this returns null for every name.
        /// </summary>
        public IAppClientBehaviour CreateAppClient(string appName) { return null; }
        public IWebAppClientBehaviour CreateWebAppClient(string webAppName)
        {
            // The name comparison is exact and case-sensitive.
            return webAppName == "Noticeboard Web" ? new NoticeboardWebApp() : null;
        }

        public IAppServerBehaviour CreateAppServer(string appServerId)
        {
            // Each matching call returns a new server instance, so nothing is shared between
            // servers except what lives in shared storage.
            return appServerId == "Noticeboard" ? new NoticeboardServer() : null;
        }
    }

    public class NoticeboardServer : IAppServerBehaviour
    {
        private IAppServerCapabilities capabilities;

        /// <summary>
        /// Startup has to run before ProcessAppCommand, because that method dereferences the
        /// capabilities kept here.
        /// </summary>
        public void Startup(IAppServerCapabilities capabilities) { this.capabilities = capabilities; }
        public void Shutdown() { }

        public void ProcessAppCommand(AppCommand command, AppCommandResultsHolder results)
        {
            // Any command other than "Post" throws instead of being ignored.
            if (command.CommandName != "Post")
            {
                throw new InvalidOperationException("Unknown command " + command.CommandName);
            }

            // The list is looked up in SharedStorage on every call, so posts accumulate in the one
            // named list.
            var notices = capabilities.SharedStorage.GetStorageList<string>("notices");
            notices.Add(command.Parameters.GetStringParam("text"));
            // Count is read after the add, so the first post to an empty list reports 1.
            results.Result = new NoticesPosted { Count = notices.Count, AppDomainName = AppDomain.CurrentDomain.FriendlyName };
        }

        public InfoTreeNodeCollection GetAssessableStateInfo() { return null; }

        /// <summary>
        /// Returns false and leaves result untouched, so no condition is ever evaluated here.
        /// </summary>
        public bool EvaluateCondition(AppCondition condition, ref bool result) { return false; }
    }

    /// <summary>
    /// The noticeboard's web app: its page templates read the board title and greet the user
    /// named in the page's get data.
    /// </summary>
    public class NoticeboardWebApp : IWebAppClientBehaviour, ITemplateInfoSource
    {
        /// <summary>
        /// "title" is the only variable, and GetVariableValue returns null for any other name.
        /// </summary>
        public string[] GetVariableNames() { return new[] { "title" }; }

        public object GetVariableValue(string variableName) { return variableName == "title" ? "Notices & News" : null; }

        public object Call(string functionName, Dictionary<string, string> postData, Dictionary<string, string> getData, object[] args)
        {
            // For "greet" with args[0] "Hello" and a getData user of "bob", the result is "Hello,
            // bob (" plus the domain name plus ")". Any other function name gives null. If there
            // are no args or no "user" key, indexing throws.
            return functionName == "greet" ? args[0] + ", " + getData["user"] + " (" + AppDomain.CurrentDomain.FriendlyName + ")" : null;
        }

        /// <summary>
        /// None of the lifecycle and message handlers below do anything.
        /// </summary>
        public void Initialise(IWebAppClientCapabilities webCapabilities) { }
        public void Start() { }
        public void Stop() { }
        public void Pause() { }
        public void Resume() { }
        public void HandleAppStateChanged(AppStateChange change) { }
        public void ExecutePluginCommand(AppCommand command) { }
        public void HandleIncomingEmail(EmailDetails details, ref bool handled) { }
        public void HandleIncomingTextMessage(TextMessageDetails details, ref bool handled) { }
        public void HandleIncomingPhoneCall(CallDetails details, PhoneState phoneState) { }
        public void HandleBrowseRequested(ref BrowseEventArgs args) { }
        public void HandlePageNotFound(string errorMessage) { }
        public object HandleWebScriptCall(string methodName, params object[] arguments) { return null; }
        /// <summary>
        /// Returns true, so script errors are suppressed.
        /// </summary>
        public bool ScriptErrorsSuppressed { get { return true; } }
    }

    /// <summary>
    /// The result has public fields and is marked serializable.
    /// </summary>
    [Serializable]
    public class NoticesPosted : IAppCommandResult
    {
        public int Count;
        public string AppDomainName;
    }
}

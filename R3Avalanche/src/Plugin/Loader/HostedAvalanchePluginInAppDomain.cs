/*
 * Runs inside a separate AppDomain as the host side of one plugin DLL, reached from the main
 * domain through PluginRuntimeEnvironment. Initialize loads the DLL and instantiates its plugin
 * class. It then loads the referenced assemblies and records every assembly in the domain, so that
 * CurrentDomain_AssemblyResolve can answer later lookups from that record or from the DLL's
 * folder. Most plugin calls go through the ExecuteIgnoreError helpers, so an exception is written
 * into the Errors list and the caller gets a default value instead. Client and server behaviours
 * returned by the plugin are wrapped in hosted objects that keep a reference back to this host.
 * Shutdown stops the plugin and disposes the message loop.
 */
using R3.Avalanche.Apps;
using R3.Avalanche.Plugin;
using R3.Avalanche.Plugin.Utils;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;


namespace R3.Avalanche.Plugin.Loader
{
    public class HostedAvalanchePluginInAppDomain : MarshalByRefObjectPersistent, IAvalanchePlugin, IAppDomainObjectHosted
    {

        /// <summary>
        /// Holds the text of every exception caught by the ExecuteIgnoreError helpers; it is
        /// exposed through Errors and copied out by PluginRuntimeEnvironment.Errors.
        /// </summary>
        private BindingList<string> errors = new BindingList<string>();

        /// <summary>
        /// Keyed by assembly full display name; filled by registerKnowAssemblies and read first by
        /// the resolve handler.
        /// </summary>
        private Dictionary<string, Assembly> knownAssemblies = new Dictionary<string, Assembly>();

        public HostedAvalanchePluginInAppDomain()
        {
            webAppSubstitutor = new PrivarelTemplateSubstitutor();
            loopEngine = new MessageLoopEngine("HostedAvalanchePluginInAppDomain");

            // GuiAction.Invoker is set to this host's message loop, so the GuiAction.Do calls in
            // Startup and the GUI-thread helpers go through this engine.
            GuiAction.Invoker = loopEngine.Invoker;
        }

        Assembly assembly;
        IAvalanchePlugin plugin;
        RestrictedAreaManager restrictedAreaManager;        
        string dllPath;
        ITemplateSubstitutor webAppSubstitutor;



        #region IAppDomainObjectHosted Members

        AppDomainHost appDomainHost;

        public void AppDomainInitialise(AppDomainHost appDomainHost)
        {
            this.appDomainHost = appDomainHost;
            // Hooking AssemblyResolve on the current (plugin) domain routes its failed assembly
            // loads to CurrentDomain_AssemblyResolve.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        }

        #endregion

        #region IAvalanchePlugin Members

        MessageLoopEngine loopEngine;

        void errors_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemAdded)
            {
                DebugUtils.DebugWriteLine(errors[e.NewIndex]);
            }
        }
        public string DllPath
        {
            get
            {
                return dllPath;
            }
        }

        public override bool Equals(object obj)
        {
            HostedAvalanchePluginInAppDomain that_object = obj as HostedAvalanchePluginInAppDomain;
            if (that_object != null)
            {
                // Equality and the hash code follow the loaded plugin instance, so two hosts
                // compare equal when their plugins do.
                return this.plugin.Equals(that_object.plugin);
            }

            return false;
        }

        public override int GetHashCode()
        {
            return plugin.GetHashCode();
        }


        public override string ToString()
        {
            // Before Initialize assigns a plugin, this returns "uninitialized " followed by the
            // type's full name.
            if (plugin != null)
            {
                return plugin.ToString();
            }

            return string.Format("uninitialized {0}.", typeof(HostedAvalanchePluginInAppDomain));
        }


        public void Startup()
        {
            // The plugin's Startup runs through GuiAction.Do, wrapped so that any exception is
            // logged into Errors instead of reaching the caller.
            this.ExecuteIgnoreError(() =>
                {
                    GuiAction.Do(() => plugin.Startup());
                });
        }

        /// <summary>
        /// Unlike Startup, an exception from plugin.Shutdown propagates to the caller; in that case
        /// the loop engine below is not disposed. PluginRuntimeEnvironment catches and reports it.
        /// </summary>
        public void Shutdown()
        {
            if (plugin != null)
            {
                plugin.Shutdown();
                // Nulling both fields makes a repeated Shutdown call do nothing.
                plugin = null;
            }

            if (loopEngine != null)
            {
                loopEngine.Dispose();
                loopEngine = null;
            }
        }


        void registerKnowAssemblies()
        {
            // Captures a snapshot of the assemblies loaded at call time; assemblies loaded later
            // are not added here.
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                // A duplicate full name keeps the first assembly seen, because Dictionary.Add
                // would throw on a repeated key.
                if (!knownAssemblies.ContainsKey(a.FullName))
                {
                    knownAssemblies.Add(a.FullName, a);
                }
            }
        }

        public Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {

            // An exact full-name match in the recorded assemblies is answered without touching the
            // file system.
            if (knownAssemblies.ContainsKey(args.Name))
            {
                return knownAssemblies[args.Name];
            }

            try
            {
                string folderPath = new FileInfo(dllPath).DirectoryName;
                // Only the simple name before the first comma is kept; for example, "Foo.Bar,
                // Culture=neutral" gives "Foo.Bar", so version and key parts of the request are
                // ignored when probing.
                string assemblyName = args.Name.Split(new string[] { "," }, StringSplitOptions.None)[0];
                return this.loadAssemlbyFromPluginDllFolder(folderPath, assemblyName);
            }
            catch (Exception)
            {
            }

            return null;


        }

        Assembly loadAssemlbyFromPluginDllFolder(string folderPath, string assemblyName)
        {

            if (!string.IsNullOrEmpty(assemblyName))
            {
                // The probe looks only in the plugin DLL's own folder, under <name>.dll and then
                // <name>.exe.
                string dll_path = Path.Combine(folderPath, string.Format("{0}.dll", assemblyName));
                string exe_path = Path.Combine(folderPath, string.Format("{0}.exe", assemblyName));

                // A .dll takes precedence over an .exe of the same name; null is returned when
                // neither exists or the name is null or empty.
                if (File.Exists(dll_path))
                {
                    return Assembly.LoadFile(dll_path);
                }
                else
                    if (File.Exists(exe_path))
                    {
                        return Assembly.LoadFile(exe_path);
                    }
            }

            return null;
        }

        public IList<string> Errors
        {
            get { return errors; }
        }


        public RestrictedAreaManager RestrictedAreaManager
        {
            get { return restrictedAreaManager; }
        }


        public void Initialize(string applicationName, string dllPath, List<string> internalAvalancheTypesFullNames, ILogWriter logWriter, IScreenBoundProvider screenBoundProvider)
        {
            // dllPath is stored before any loading starts, because the resolve handler reads it to
            // find the plugin folder while the plugin's dependencies are loaded.
            this.dllPath = dllPath;

            DebugSettings.LogWriter = logWriter;

            assembly = Assembly.LoadFile(dllPath);

            foreach (var type in assembly.GetTypes())
            {
                if (!type.IsAbstract && !type.IsInterface)
                {
                    // Matching is by interface simple name, so an interface named IAvalanchePlugin
                    // from another namespace would also match.
                    if (type.GetInterface(typeof(IAvalanchePlugin).Name) != null)
                    {
                        // plugin class only
                        if (type != null && !internalAvalancheTypesFullNames.Contains(type.FullName))
                        {                            
                            plugin = (IAvalanchePlugin)assembly.CreateInstance(type.FullName, true, BindingFlags.CreateInstance, null, null, null, null);
                        }
                    }
                }
            }

            if (plugin == null)
            {
                throw new ArgumentException("Customization class not found.");
            }
            // Referenced assemblies are loaded eagerly here, so their resolution, including
            // fallbacks through the resolve handler, happens during Initialize.
            // registerKnowAssemblies runs afterwards so that they are included in its snapshot.
            assembly.GetReferencedAssemblies().Foreach((asm) => Assembly.Load(asm));
            registerKnowAssemblies();

            // The restricted-area manager exists only after a successful Initialize;
            // ClearAllDisposedObject and RestrictedAreaManager depend on it.
            this.restrictedAreaManager = new RestrictedAreaManager(screenBoundProvider);
        }

        public System.ComponentModel.ISynchronizeInvoke Invoker
        {
            get { return loopEngine.Invoker; }
        }

        #region AppClientBehaviour Related
        public AppDetails[] SupportedAppClients
        {
            get
            {
                // On an exception the error is logged and default(T), here null, is returned;
                // AvalancheCustomisationWrapper turns a null client, condition or command array
                // into an empty one.
                return this.ExecuteIgnoreError<AppDetails[]>(() => plugin.SupportedAppClients);
            }
        }


        public string[] SupportedAppServerIds
        {
            get
            {
                return this.ExecuteIgnoreError<string[]>(() => plugin.SupportedAppServerIds);
            }
        }

        public IAppClientBehaviour CreateAppClient(string appName)
        {
            // Only app-client creation runs on the message-loop thread; web-app and server
            // creation below run on the calling thread.
            return this.ExecuteIgnoreErrorInGuiThread<IAppClientBehaviour>(() => createAppClientBehaviour(appName));            
        }

        #region WebAppClientBehaviour related
        public IWebAppClientBehaviour CreateWebAppClient(string webAppName)
        {
            return this.ExecuteIgnoreError<IWebAppClientBehaviour>(() => createWebAppClientBehaviour(webAppName));            
        }
        #endregion

        public IAppServerBehaviour CreateAppServer(string appServerId)
        {
            return this.ExecuteIgnoreError<IAppServerBehaviour>(() => createAppSubServerBehaviour(appServerId));            
        }
        


        private IAppClientBehaviour createAppClientBehaviour(string appName)
        {
            IAppClientBehaviour appClient = plugin.CreateAppClient(appName);

            if (appClient != null)
            {
                //build the hosted app client
                appClient = new HostedAppClientBehaviourInAppDomain(appClient, this);
            }
            return appClient;
        }


        #region WebAppClientBehaviour Related
        private IWebAppClientBehaviour createWebAppClientBehaviour(string webAppName)
        {
            IWebAppClientBehaviour webAppClient = plugin.CreateWebAppClient(webAppName);


            if (webAppClient != null)
            {
                //build the hosted web app client
                webAppClient = new HostedWebAppClientBehaviourInAppDomain(webAppClient, this);
            }
            return webAppClient;
        }
        #endregion


        private IAppServerBehaviour createAppSubServerBehaviour(string appSubServerId)
        {
            IAppServerBehaviour appServerBehaviour = plugin.CreateAppServer(appSubServerId);

            if (appServerBehaviour == null)
            {
                return null;
            }

            //build the hosted app server
            return new HostedAppServerBehaviourInAppDomain(appServerBehaviour, this);

        }
        #endregion

        #region AppCondition & AppCommand
        public AppConditionInfo[] SupportedAppConditions
        {
            get
            {
                return this.ExecuteIgnoreError<AppConditionInfo[]>( () => plugin.SupportedAppConditions );
                
            }
        }

        
        public AppCommandInfo[] SupportedAppCommands
        {
            get
            {
                return this.ExecuteIgnoreError<AppCommandInfo[]>( () => plugin.SupportedAppCommands );
            }

        }


        #endregion
        #region Plugin Details
        public string PluginId
        {
            get
            {
                return this.ExecuteIgnoreError<string>( () => plugin.PluginId );
            }
        }

        public string PluginAuthor
        {
            get
            {
                return this.ExecuteIgnoreError<string>( () => plugin.PluginAuthor );
            }
        }

        public string PluginVersion
        {
            get
            {
                return this.ExecuteIgnoreError<string>( () => plugin.PluginVersion);
            }
        }

        public Image PluginIcon
        {
            get
            {
                // Image values cannot cross the domain boundary, so callers must use
                // PluginIconAsByteArray; PluginRuntimeEnvironment.PluginIcon rebuilds the bitmap
                // from those bytes.
                throw new ArgumentException( "You should use PluginIconAsByteArray() instead of this method because Image is not serializable.");
            }
        }

        public byte[] PluginIconAsByteArray
        {
            get
            {
                return this.ExecuteIgnoreError<byte[]>(
                    () => InternalImageUtils.GetImageDataFromBitmap( plugin.PluginIcon )
                    );
            }
        }

        public ITemplateSubstitutor WebAppTemplateSubstitutor
        {
            get { return webAppSubstitutor; }
        }


        #endregion

        #region log utils
        public void LogException(Exception ex)
        {
            // Stores ex.ToString(), which holds the exception type, message and stack trace, so
            // the full detail reaches Errors.
            LogException(ex.ToString());
        }

        public void LogException(string errorMessage)
        {
            errors.Add(errorMessage);
        }

        public void WriteLog(string logText)
        {
            DebugUtils.DebugWriteLine(logText);
        }

        public void ExecuteIgnoreError(Action method)
        {
            try
            {
                method();
            }
            catch (Exception ex)
            {
                this.LogException(ex);
            }
        }

        public void ExecuteIgnoreErrorInGuiThread(Action method)
        {
            try
            {
                // The try surrounds GuiAction.Do, so only exceptions that GuiAction.Do lets escape
                // are caught here.
                GuiAction.Do(method);
            }
            catch (Exception ex)
            {
                this.LogException(ex);
            }
        }

        public T ExecuteIgnoreError<T>(ActionWithResult<T> method)
        {
            try
            {
                return method();
            }
            catch (Exception ex)
            {
                this.LogException(ex);
            }

            return default(T);
        }

        public T ExecuteIgnoreErrorInGuiThread<T>(ActionWithResult<T> method)
        {
            T result = default(T);

            // Here the try sits inside the delegate, so the exception is caught on the thread
            // running method. result then keeps default(T), which the captured variable carries
            // back to the caller.
            GuiAction.Do(() =>
                {
                    try
                    {
                        result = method();
                    }
                    catch (Exception ex)
                    {
                        this.LogException(ex);
                    }
                });


            return result;
        }
        #endregion


        public void ClearAllDisposedObject()
        {
            restrictedAreaManager.ClearAllDisposedObject();
        }


        public void SetDependentServices(Avalanche.Plugin.Utils.IScenarioInfoSource source)
        {
            // Static fields are per AppDomain, so ScenarioInfo.Source has to be set inside this
            // domain separately from the main domain's copy.
            ScenarioInfo.Source = source;
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using Autofac;
using Humanizer;

using R3.Avalanche.Client;
using R3.Avalanche.Licensing;
using R3.Avalanche.Plugin.Loader;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using R3.Avalanche.SimTypes;
using R3.Avalanche.SimApps;

namespace R3.Avalanche.Plugin
{
    /// <summary>
    /// Core Class that handles loading the customizations for Avalanche
    /// </summary>
	public class CustomizationHub
	{
        /// <summary>
        /// The plugin info of the list of dlls that are valid plugins in a cached directory
        /// </summary>
        public const string PLUGIN_INFO_FILE = "PluginInfo.dat";

        /// <summary>
        /// The plugin directory
        /// </summary>
        private string pluginDirectory = null;

        /// <summary>
        /// The known assemblies
        /// </summary>
        private Dictionary<string, Assembly> knownAssemblies;

        /// <summary>
        /// The warning messages
        /// </summary>
        private List<string> warningMessages = null;

        /// <summary>
        /// Gets the warning messages.
        /// </summary>
        /// <value>
        /// The warning messages.
        /// </value>
        public List<string> WarningMessages
        {
            get
            {
                // Created on first read, so callers can always add to the list; HasWarningMessages
                // checks without creating it.
                warningMessages = warningMessages ?? new List<string>();
                return warningMessages;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has warning messages.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has warning messages; otherwise, <c>false</c>.
        /// </value>
        public bool HasWarningMessages
        {
            get
            {
                return warningMessages != null && warningMessages.Count > 0;
            }
        }

        /// <summary>
        /// Gets the machine cache manager.
        /// </summary>
        /// <value>
        /// The machine cache manager.
        /// </value>
        private static readonly MachineCacheManager MACHINE_CACHE_MANAGER = new MachineCacheManager(typeof(CustomizationHub).Name);

        /// <summary>
        /// Unloads the customization assembly.
        /// </summary>
        private void unloadCustomizationAssembly()
        {
            if (loadedCustomizationNames != null)
            {
                // The names list is static, so clearing it here makes IsCoreException stop
                // attributing stack traces to the unloaded plugins.
                loadedCustomizationNames.Clear();
            }

            if (pluginGroup != null)
            {
                pluginGroup.Shutdown();
                pluginGroup = null;
            }
        }

        /// <summary>
        /// Loads the customization class.
        /// </summary>
        /// <param name="customization">The customization.</param>
        private void loadCustomizationClass(List<IInternalAvalanchePlugin> customization)
        {
            bool plugin_load_success = false;
            try
            {
                // An empty list gets the null plugin, so the group always has at least one member.
                if (customization.Count == 0)
                {
                    customization.Add(getNullPlugin());
                }

                pluginGroup = new PluginGroup(customization);
                pluginGroup.Startup();

                plugin_load_success = true;
            }
            catch (PluginCollisionException ex)
            {
                // Only a collision is caught here; other exceptions propagate to
                // initCustomizationFromPluginPath, which wraps them.
                writePluginCollisionIssuesToServerLog(ex);
            }

            // After a collision the whole list is replaced by the null plugin, so none of the
            // colliding plugins are loaded.
            if(plugin_load_success == false)
            {
                customization.Clear();
                customization.Add(getNullPlugin());
                pluginGroup = new PluginGroup(customization);
                pluginGroup.Startup();
            }

            // Names come from the final list, so after a fallback only the null plugin's id is
            // recorded.
            loadedCustomizationNames.Clear();

            foreach (var pluginInfo in customization)
            {
                loadedCustomizationNames.Add(pluginInfo.PluginId);
            }
        }

        /// <summary>
        /// Gets or sets the main instance.
        /// </summary>
        /// <value>
        /// The main instance.
        /// </value>
        private static AsyncVariable<CustomizationHub> mainInstance;

        /// <summary>
        /// Gets the main instance a sync.
        /// </summary>
        /// <value>
        /// The main instance a sync.
        /// </value>
        public static AsyncVariable<CustomizationHub> MainInstanceASync
        {
            get
            {
                // Reading before InitCustomizationFromPluginsPath, or after ShutdownCustomization,
                // throws rather than returning null.
                if (mainInstance != null)
                {
                    return mainInstance;
                }

                throw new CustomizationException("The customization hub has not been initialized yet. A customization assembly must be loaded");
            }
        }

        /// <summary>
        /// Gets the main instance.
        /// </summary>
        /// <value>
        /// The main instance.
        /// </value>
        public static CustomizationHub MainInstance
        {
            get { return MainInstanceASync.Value; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is initialised.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is initialised; otherwise, <c>false</c>.
        /// </value>
        public static bool IsInitialised
        {
            get { return mainInstance != null; }
        }

        /// <summary>
        /// Initializes the customization from the plugin path.
        /// </summary>
        /// <param name="pluginDirectoryValue">The plugin directory value.</param>
        public static void InitCustomizationFromPluginsPath(string pluginDirectoryValue)
        {
            // Later calls are ignored, even with a different directory, until
            // ShutdownCustomization clears the instance.
            if (mainInstance != null)
            {
                return;
            }

            // Only the factory is stored here; the hub is built through the AsyncVariable, and
            // MainInstance reads its Value.
            mainInstance = new AsyncVariable<CustomizationHub>(() => new CustomizationHub(pluginDirectoryValue));
        }

        /// <summary>
        /// Shutdowns the customization.
        /// </summary>
        public static void ShutdownCustomization()
        {
            if (IsInitialised == false)
            {
                return;
            }

            try
            {
                MainInstance.unloadCustomizationAssembly();
            }
            catch (Exception ex)
            {
                Devel.CriticalWriteException(ex);
            }

            // Cleared even when unloading failed, so a later InitCustomizationFromPluginsPath can
            // run again.
            mainInstance = null;
        }

        /// <summary>
        /// Gets the plugin group.
        /// </summary>
        /// <value>
        /// The plugin group.
        /// </value>
        public IPluginGroup PluginGroup
        {
            get
            {
                // Locks the static SyncRoot, which is shared by every hub instance.
                lock (SyncRoot)
                {
                    return pluginGroup;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is registered.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is registered; otherwise, <c>false</c>.
        /// </value>
        public bool IsRegistered { get; set; }

        #region PluginLoading

        /// <summary>
        /// Plugin Load Warnings
        /// </summary>
        public List<string> PluginLoadWarnings = new List<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomizationHub"/> class.
        /// </summary>
        private CustomizationHub(string pluginDirectoryValue)
        {
            this.PluginLoadWarnings = new List<string>();

            // Other products never scan the directory; they get an empty PluginGroup and leave the
            // assembly resolver and loaded names untouched.
            if (LicenseService.IsSTProduct == true)
            {
                //Automatic customization loading is only valid for ST products
                Devel.LogInfo(string.Format("Product is ST, initialising customization from plugin path {0}", pluginDirectoryValue));
                initCustomizationFromPluginPath(pluginDirectoryValue);
                return;
            }

            //This else defaults to a null customization
            pluginGroup = new PluginGroup();
        }

        /// <summary>
        /// This exception checker returns false when an exception's stack trace contain the name of customization dll
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        static bool coreExceptionChecker( Exception e )
        {
            if (LoadedCustomizationNames != null)
            {
                foreach (var item in LoadedCustomizationNames)
                {
                    // A plain substring test on the stack trace text, so any frame mentioning a
                    // loaded plugin id counts. An exception that was never thrown has no stack
                    // trace and is treated as core.
                    if (e.StackTrace != null && e.StackTrace.Contains(item))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Gets the plugin directory.
        /// </summary>
        /// <value>
        /// The plugin directory.
        /// </value>
        public string PluginDirectory
        {
            get { return pluginDirectory; }
        }

        /// <summary>
        /// Finds the assemblies in the app domain.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="ResolveEventArgs" /> instance containing the event data.</param>
        /// <returns></returns>
        public Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            //check known dictionaries
            if (knownAssemblies.ContainsKey(args.Name))
            {
                // Matches only the exact full name from the snapshot or from
                // registerKnownPluginAssembly, so a plugin referencing another version of a loaded
                // assembly gets null here.
                return knownAssemblies[args.Name];
            }

            // This handler is called only when the common language runtime tries to bind to the assembly and fails.
            return null;
        }

        public static readonly List<Type> InternalTypes = new List<Type>()
        {
            typeof(PluginRuntimeEnvironment),
            typeof(HostedAvalanchePluginInAppDomain),
            typeof(AvalancheCustomisationWrapper),
            typeof(NullPlugin),
        };

        /// <summary>
        /// Initializes the customization from plugin directory.
        /// </summary>
        /// <param name="pluginDirectoryValue">The plugin directory value.</param>
        private void initCustomizationFromPluginPath(string pluginDirectoryValue)
        {
            // A null directory becomes an empty path rather than an error at this point.
            pluginDirectory = pluginDirectoryValue ?? "";

            warningMessages = new List<string>();
            // The snapshot is taken before the resolver is attached, so it holds only assemblies
            // loaded before any plugin.
            knownAssemblies = getAllKnownAssemblies();
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

            string pluginFilename = "";
            try
            {
                //Clear up some loaded values
                loadedCustomizationNames = new List<string>();

                /*
                 * The current working directory isn't always the directory where the .exe file is
                 * Until now, we were never changing the working dir, but for some console client apps, we need different working dir
                 * and hence we must use the dir of the executable
                 * NOTE::
                 * It is very important to use FileUtils.EnsureDirectoryExists and not Directory.CreateDirectory as the former uses
                 * Extended relative path to ensure  if our directory name has more than 180 chars anywhere in the path 
                 * Otherwise, we'll get Directory Not found exceptions when we try to load the path
                 */
                FileUtils.EnsureDirectoryExists(pluginDirectory); //One should never get this exception, but since we got many issues with invalid characters in Filenames in the past, better be safe than sorry

                Devel.LogInfo("Get plug-ins from directory: {0}", pluginDirectory);
                //Build me the plugins
                List<IInternalAvalanchePlugin> pluginInstances = getCustomisationsFromDirectory(pluginDirectory);
                // An empty result still loads, since loadCustomizationClass falls back to the null
                // plugin.
                loadCustomizationClass(pluginInstances);
            }
            catch (ConfigurationErrorsException)
            {
                //This exception is thrown if we try...catch(ConfigurationErrorsException) and
                //there is no such element.
                throw new CustomizationException(string.Format("Customization Plugin not specified in configuration file"));
            }
            catch (FileNotFoundException)
            {
                throw new CustomizationException(string.Format("Avalanche customization plugin '{0}' not found in configured path", pluginFilename));
            }
            catch (ReflectionTypeLoadException rtle)
            {
                throw new CustomizationException("Plugin load error", rtle);
            }
            catch (Exception e)
            {
                // Every failure inside the try leaves this method as a CustomizationException.
                throw new CustomizationException("Error initializing Avalanche customization Plugin", e);
            }
        }

        /// <summary>
        /// Gets all known assemblies.
        /// Used to check references in customization layer and make sure the EXACT HASH VALUES are the same
        /// referencing different versions of the same file causes problems
        /// </summary>
        /// <returns></returns>
        private static Dictionary<string, Assembly> getAllKnownAssemblies()
        {
            var knownAssemblies = new Dictionary<string, Assembly>();

            var all_current_domain_assemblies = AppDomain.CurrentDomain.GetAssemblies();

            foreach (var assembly in all_current_domain_assemblies)
            {
                if (knownAssemblies.ContainsKey(assembly.FullName) == false)
                {
                    knownAssemblies.Add(assembly.FullName, assembly);
                }
            }
            return knownAssemblies;
        }

        /// <summary>
        /// Gets the custom plugins from directory.
        /// 
        /// </summary>
        /// <param name="pluginDirectory">The plugin directory.</param>
        /// <returns></returns>
        private List<IInternalAvalanchePlugin> getCustomisationsFromDirectory(string pluginDirectory)
        {
            if (FileUtils.DirectoryExists(pluginDirectory) == false)
            {
                // A missing directory gives no plugins and no warnings; the null plugin is used
                // instead.
                return new List<IInternalAvalanchePlugin>();
            }

            var dirData = getPluginDirectoryData(pluginDirectory);

            // Scan warnings go to PluginLoadWarnings, while plugins that fail to construct below
            // are reported in warningMessages.
            PluginLoadWarnings.AddRange(dirData.PluginLoadWarnings);

            var result = new List<IInternalAvalanchePlugin>();

            //look for any valid dll files
            foreach (var avalancheDLLFile in dirData.ValidDllFiles)
            {
                PluginRuntimeEnvironment customisationFactory = null;
                try
                {
                    //attempt to create the customisation factory
                    customisationFactory = new PluginRuntimeEnvironment(avalancheDLLFile);
                }
                catch(Exception e)
                {
                    // A plugin that fails to construct is skipped, and the remaining files still
                    // load.
                    warningMessages.Add(string.Format("Plugin '{0}' could not load:\r\n\r\n{1}", avalancheDLLFile, e));
                }

                if (customisationFactory != null)
                {
                    lock (result)
                    {
                        result.Add(new AvalancheCustomisationWrapper(customisationFactory, avalancheDLLFile));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the plugin directory data.
        /// </summary>
        /// <param name="pluginDirectory">The plugin directory.</param>
        /// <returns></returns>
        private static PluginDirectoryData getPluginDirectoryData(string pluginDirectory)
        {
            Devel.LogInfo("Get plug-ins cache key for directory: {0}", pluginDirectory);
            // The key is derived from the MD5 hash FileUtils computes for the directory, so a
            // differing hash means a fresh scan instead of the cached list.
            var cacheKey = getCacheKeyForDirectory(pluginDirectory);
            Devel.LogInfo("Plug-in cache key is: {0}", cacheKey);
            using (new SpeedProfiler("CustomisationHub - getPluginDirectoryData"))
            {
                
                try
                {
                    var cached_path = MACHINE_CACHE_MANAGER.GetCacheFile(cacheKey);
                    if (FileUtils.FileExists(cached_path) == true)
                    {
                        // A cache hit returns the stored list and warnings without searching or
                        // checking any dll.
                        return (PluginDirectoryData)SerializeUtils.FromFile(cached_path);
                    }
                }
                catch (Exception)
                {
                    //ignore cache exceptions
                }

                // Any cache read failure falls through to a full rescan.
                var verifiedDllFiles = new List<string>();
                var unverifiedDllFiles = new List<string>();

                //search the plugins directory
                searchAllPluginDLLs(pluginDirectory, ref verifiedDllFiles, ref unverifiedDllFiles);

                //search the plugins sub directories
                DirectoryInfo dir = new DirectoryInfo(pluginDirectory);
                // GetDirectories returns only immediate subdirectories, so dlls nested deeper are
                // never found.
                foreach (var subDir in dir.GetDirectories())
                {
                    Devel.LogInfo("Search Plug-ins for subdirectory: {0}", subDir.FullName);
                    searchAllPluginDLLs(subDir.FullName, ref verifiedDllFiles, ref unverifiedDllFiles);
                }

                var warningMessages = new List<string>();

                using (new SpeedProfiler("CustomisationHub - ValidDLLFilter"))
                {
                    // Dlls listed in PluginInfo.dat skip the domain check; only files found by
                    // extension are loaded and tested.
                    if (unverifiedDllFiles.Count > 0)
                    {
                        var validFiles = filterToValidPluginDll(unverifiedDllFiles, out warningMessages);
                        verifiedDllFiles.AddRange(validFiles);
                    }
                }

                // The filter's warnings are cached with the list, so a cache hit reports the same
                // warnings.
                var pluginData = new PluginDirectoryData(verifiedDllFiles, warningMessages);

                string temp_path = FileUtils.GetTempFileName();
                // Written to a temp file first, then passed to the cache manager under the key.
                SerializeUtils.ToFile(temp_path, pluginData);
                MACHINE_CACHE_MANAGER.SetCacheFile(cacheKey, temp_path);

                return pluginData;
            }
        }

        /// <summary>
        /// Searches all the Plug-ins dlls.
        /// </summary>
        /// <param name="dirPath">The dir path.</param>
        /// <param name="verifiedDllFiles">The verified DLL files.</param>
        /// <param name="unverifiedDllFiles">The unverified DLL files.</param>
        private static void searchAllPluginDLLs(string dirPath, ref List<string> verifiedDllFiles, ref List<string> unverifiedDllFiles)
        {
            string pluginInfoFile = Path.Combine(dirPath, PLUGIN_INFO_FILE);

            Devel.LogInfo("Search All Plug-ins - using plug-in info file: {0}", pluginInfoFile);

            //Check for existance of plugin info file. It contains all the VALID dlls that were loaded
            //previously and determined to be valid.  
            if (File.Exists(pluginInfoFile))
            {
                // Names are separated by any whitespace and resolved against dirPath: A.dll and
                // B.dll on separate lines give dirPath\A.dll and dirPath\B.dll.
                var allFiles = (File.ReadAllText(pluginInfoFile) ?? "").Split(new[] { " ", "\r", "\n", "\t" }, StringSplitOptions.RemoveEmptyEntries);
                Devel.LogInfo("Plug-in list: {0}", allFiles);
                var filesWithFullPath = allFiles.ConvertAll(file => Path.Combine(dirPath, file));
                // Listed files that no longer exist are dropped without a warning.
                filesWithFullPath = filesWithFullPath.Filter(File.Exists);
                verifiedDllFiles.AddRange(filesWithFullPath);
            }
            else
            {
                Devel.LogInfo("Plug-ins info file doesn't exist - searching manually");
                //Only registered dll's that are known to be valid are added to this file.
                //If this file doesn't exist, proceed to search the directory for all valid dll's
                var allDlls = Directory.GetFiles(dirPath).Filter(file => file.ToLower().EndsWith(".dll"));
                Devel.LogInfo("Manual search found the following plug-in files: {0}", (allDlls != null ? allDlls.Humanize() : null) ?? "None");
                if (allDlls != null)
                {
                    // Without an info file, every file ending in .dll, in any letter case, is
                    // treated as unverified; with one, files not listed are ignored.
                    unverifiedDllFiles.AddRange(allDlls);
                }
            }
        }

        /// <summary>
        /// Gets the cache key for directory.
        /// </summary>
        /// <param name="pluginDirectory">The plugin directory.</param>
        /// <returns></returns>
        private static MachineCacheKey getCacheKeyForDirectory(string pluginDirectory)
        {
            //adjust for nulls
            pluginDirectory = pluginDirectory ?? "";

            // MD5 is 16 bytes; BitConverter gives "0A-1B-..." and removing the dashes leaves 32
            // hex digits, so bytes 0A,1B become "0A1B".
            var assemblySavedHashHex = BitConverter.ToString(FileUtils.GetDirectoryMD5Hash(pluginDirectory));
            var cacheKeyString = assemblySavedHashHex.Replace("-", "");

            //generate the cache key
            return new MachineCacheKey(cacheKeyString, cacheKeyString);
        }

        /// <summary>
        /// Filters to valid plugin dll.
        /// </summary>
        /// <param name="dll_files">The DLL files.</param>
        /// <returns></returns>
        private static List<string> filterToValidPluginDll(List<string> dll_files, out List<string> warningMessages)
        {
            AppDomainHost appDomainHost = null;
            try
            {
                // A fresh domain for each run, disposed below, so every candidate loaded for
                // checking is unloaded with it.
                appDomainHost = AppDomainPools.GetNewAppDomain();

                var results = appDomainHost.CreateObject<PluginDllChecker>();

                // The checker lives in the other domain, so both lists come back across the domain
                // boundary.
                dll_files = results.FilterPluginDlls(dll_files, out warningMessages);
            }
            finally
            {
                //always unload the app domain so dll resources don't get left locked
                if (appDomainHost != null)
                {
                    appDomainHost.Dispose();
                }
            }

            return dll_files;
        }

        /// <summary>
        /// Gets the null plugin.
        /// </summary>
        /// <returns></returns>
        static IInternalAvalanchePlugin getNullPlugin()
        {
            // The null plugin has no dll path.
            return new AvalancheCustomisationWrapper(new NullPlugin(), null);
        }

        /// <summary>
        /// Gets the loaded customization names.
        /// </summary>
        public static List<string> LoadedCustomizationNames
        {
            get
            {
                // Static and shared across instances; null until a directory scan starts in
                // initCustomizationFromPluginPath.
                return loadedCustomizationNames;
            }
        }

        /// <summary>
        /// The loaded customization names
        /// </summary>
        static List<string> loadedCustomizationNames;

        /// <summary>
        /// Gets the internal types.
        /// </summary>
        public static List<string> InternalTypesFullName
        {
            get
            {
                // Builds a new list on each read, so callers may change it without affecting
                // InternalTypes.
                var internalTypes = new List<string>();
                foreach (var t in InternalTypes)
                {
                    internalTypes.Add(t.FullName);
                }

                return internalTypes;
            }
        }

        /// <summary>
        /// Writes the plugin collision issues to server log.
        /// </summary>
        /// <param name="ex">The ex.</param>
        private void writePluginCollisionIssuesToServerLog(PluginCollisionException ex)
        {
            warningMessages.Add(ex.Message);
        }

        /// <summary>
        /// Writes the type load issues to server log.
        /// </summary>
        /// <param name="assemblyPath">The assembly path.</param>
        /// <param name="rle">The rle.</param>
        private void writeTypeLoadIssuesToServerLog(string assemblyPath, ReflectionTypeLoadException rle)
        {
            // Get the array of LoaderExceptions (some class did not get loaded because of load issues of another assembly
            Exception[] exc = rle.LoaderExceptions;

            // Check if there are any LoaderExceptions.
            if (exc != null && exc.Length > 0)
            {
                // Adds three header lines and then one line per loader exception; nothing is added
                // when there are none.
                warningMessages.Add(String.Format("Attempt to load customization DLL {0} failed.", assemblyPath));
                warningMessages.Add("Some types that the DLL refers to were not available.");
                warningMessages.Add("The following types that were referenced failed to load:");
                foreach (Exception ex in exc)
                {
                    warningMessages.Add(String.Format("{0}\n", ex));
                }
            }
        }

        #endregion PluginLoading

        private void registerKnownPluginAssembly(Assembly assembly)
        {
            if (assembly != null)
            {
                // Replaces any entry with the same full name, so the latest registration wins.
                knownAssemblies[assembly.FullName] = assembly;
            }            
        }

        #region Constructors
        /// <summary>
        /// Indicated if an exception is a core exception. Core exceptions should be logged as an exception while other similar
        /// exceptions thrown by a plugin, should be logged as a warning
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public static bool IsCoreException( Exception e)
	    {
                    // These plugin exception types are never core, whatever their stack trace
                    // shows.
                    if (e is PluginDeveloperException || e is PluginAlreadyRegisteredException || e is PluginNotAvailableException) 
                    {
                        return false;
	    }
                    return coreExceptionChecker(e);
        }
         
        /// <summary>
        /// synchronization root object
        /// </summary>
        public static object SyncRoot = new object();

        /// <summary>
        /// Gets the plugin storage SYNC identifier for the supplied app details.
        /// </summary>
        /// <param name="details">The details.</param>
        /// <returns></returns>
        public static string GetPluginStorageSyncIdForAppDetails(AppDetails details)
        {
            // A web app named "Foo" gives "webstorage_Foo"; every other startup type gives
            // "winstorage_Foo".
            return (details.StartupType == AppStartUpType.Web ? "webstorage_" : "winstorage_") + details.AppName;
        }

        /// <summary>
        /// Gets or sets the plugin group.
        /// </summary>
        /// <value>
        /// The plugin group.
        /// </value>
        PluginGroup pluginGroup=null;
        #endregion Constructors
    }
}

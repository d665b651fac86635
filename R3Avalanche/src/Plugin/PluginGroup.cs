/*
 * Combines several internal plugins into one IPluginGroup. The constructor gathers their
 * conditions, commands and app clients into cached arrays. It throws PluginCollisionException on
 * repeated condition or command names within one plugin, and on an app name offered by two
 * different plugins. App names are mapped to their owning plugin, and CreateAppClient,
 * CreateWebAppClient and GetAppDetailsFor use that map. App server IDs, by contrast, are read from
 * the plugins again on every call. Startup and Shutdown visit plugins in list order, and Shutdown
 * drops the list. InstalledFeatures reports each plugin that has a DLL on disk, along with the
 * file's last write time.
 */
using R3.Avalanche.Plugin.Loader;
using R3.Avalanche.Plugin.Utils;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using R3.Avalanche.Updates;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ID=R3.Avalanche.Plugin.IBuiltinAvalanchePlugin;


namespace R3.Avalanche.Plugin
{

    public class PluginCollisionException : Exception
    {
        public PluginCollisionException()
        {
        }

        public PluginCollisionException(string message) : base(message)
        {
        }

        public PluginCollisionException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected PluginCollisionException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }


    public class PluginGroup : IPluginGroup, ISystemFeatureProvider
    {
        private List<IInternalAvalanchePlugin> customs;
        private AppDetails[] supportedAppClient;
        private AppConditionInfo[] supportedAppCondition;
        private AppCommandInfo[] supportedAppCommand;

        public PluginGroup() : this(new List<IInternalAvalanchePlugin>())
        {
        }

        /// <summary>
        /// Maps each app name to the plugin that first offered it; it is filled once in the
        /// constructor and used for routing app-client creation and detail lookup.
        /// </summary>
        private Dictionary<string, IInternalAvalanchePlugin> appClientBehaviourResponsibility = new Dictionary<string, IInternalAvalanchePlugin>();

        public PluginGroup(List<IInternalAvalanchePlugin> customs)
        {
            this.customs = customs;

            List<AppConditionInfo>  appConditionsList = new List<AppConditionInfo>();   
            List<AppCommandInfo>  appCommandList = new List<AppCommandInfo>();
            List<AppDetails> appDetailsList = new List<AppDetails>();

            foreach (var plugin in customs)
            {
                // A new set is made for each plugin, so only a name repeated within one plugin's
                // conditions throws. The same condition name from two different plugins is added
                // to the combined list twice.
                Set<string> conditionNames = new Set<string>();

                foreach (var conditionInfo in plugin.SupportedAppConditions)
                {
                    if (conditionNames.Contains(conditionInfo.ConditionName))
                    {
                        throw new PluginCollisionException(
                            string.Format("One or more plugins are offering conflicting support for the condition named '{0}'. " +
                                          "Please ask your plugin developer to ensure all plugin modules have unique condition names.",
                                          conditionInfo.ConditionName));
                    }
                    
                    conditionNames.Include(conditionInfo.ConditionName);
                }

                // SupportedAppConditions is read a second time here; for a plugin hosted in
                // another domain, that means a second cross-domain fetch of the array.
                appConditionsList.AddRange(plugin.SupportedAppConditions);

                Set<string> commandNames = new Set<string>();

                foreach (var commandInfo in plugin.SupportedAppCommands)
                {
                    if (commandNames.Contains(commandInfo.CommandName))
                    {
                        throw new PluginCollisionException(
                            string.Format("One or more plugins are offering conflicting support for the command named '{0}'. " +
                                          "Please ask your plugin developer to ensure all plugin modules have unique command names for each simulated application.",
                                          commandInfo.CommandName));
                    }

                    commandNames.Include(commandInfo.CommandName);
                }

                appCommandList.AddRange(plugin.SupportedAppCommands);

                AppDetails[] appDetails = plugin.SupportedAppClients;

                foreach(var app in appDetails)
                {
                    // Unlike the condition and command sets, this map spans all plugins. For
                    // example, if plugin A offers "Calc" and then plugin B also offers "Calc", B's
                    // entry throws; A listing "Calc" twice passes, because the owner is the same
                    // object.
                    if(appClientBehaviourResponsibility.ContainsKey(app.AppName))
                    {
                        if(appClientBehaviourResponsibility[app.AppName] != plugin)
                        {
                            throw new PluginCollisionException
                                (
                                 string.Format("One or more plugins are offering support for the same application name '{0}'. "+
                                               "Please ask your plugin developer to ensure all plugin modules have unique application names.", app.AppName)
                                );
                        }
                    }
                    else
                    {
                        appClientBehaviourResponsibility[app.AppName] = plugin;
                    }

                }

                appDetailsList.AddRange(appDetails);
            }

            supportedAppCondition = appConditionsList.ToArray();
            supportedAppCommand = appCommandList.ToArray();
            // These arrays are fixed at construction; plugins that change their lists later are
            // not reflected here.
            supportedAppClient = appDetailsList.ToArray();

        }

        /* internal plugin validation error */
        public IList<string> Errors
        {
            get
            {
                List<String> result = new List<String>();

                // A new list is built on each read, holding each plugin's errors in plugin order.
                customs.ForEach(plugin => result.AddRange(plugin.Errors));

                return result;
            }
        }

        /* to inform all internal plugins to load their dependencies. */
        public void SetDependentServices(IScenarioInfoSource scenarioInfoSource)
        {
            if (customs == null)
            {
                Devel.DebuggerBreak();
            }
            // The source is set in this domain before being forwarded, since each plugin that
            // lives in its own domain keeps a separate static copy.
            ScenarioInfo.Source = scenarioInfoSource;
            customs.ForEach(plugin => plugin.SetDependentServices(scenarioInfoSource));
        }


        public string PluginId
        {
            get
            {
                // A group has no single identity, so the identity members throw instead of picking
                // one plugin's values.
                throw new ArgumentException("This method shouldn't be used.");
            }
        }

        public string PluginAuthor
        {
            get
            {
                throw new ArgumentException("This method shouldn't be used.");
            }
        }

        public string PluginVersion
        {
            get
            {
                throw new ArgumentException("This method shouldn't be used.");
            }
        }


        public Image PluginIcon
        {
            get
            {
                throw new ArgumentException("This method shouldn't be used.");
            }
        }


        public void Startup()
        {
            if (customs != null)
            {
                foreach (var plugin in customs)
                {
                    plugin.Startup();
                }
            }
        }

        public void Shutdown()
        {
            if (customs != null)
            {
                foreach (var plugin in customs)
                {
                    plugin.Shutdown();
                }
                // Dropping the list makes a second Shutdown or a later Startup do nothing.
                customs = null;
            }
        }


        public AppDetails[] SupportedAppClients
        {
            get
            {
                return supportedAppClient;
            }
        }

        public string[] SupportedAppServerIds
        {
            get
            {
                // Built on each read by concatenating every plugin's IDs in plugin order; null
                // lists are skipped and duplicates are kept.
                List<string> appServerIds = new List<string>();
                foreach (var plugin in customs)
                {
                   string[] pluginSupportedAppServerIds = plugin.SupportedAppServerIds;
                    if (pluginSupportedAppServerIds != null)
                    { 
                        appServerIds.AddRange(pluginSupportedAppServerIds);
                    }

                }
                return appServerIds.ToArray();
            }
        }


        public IAppClientBehaviour CreateAppClient(string appName)
        {
            if (appClientBehaviourResponsibility.ContainsKey(appName))
            {
                return appClientBehaviourResponsibility[appName].CreateAppClient(appName);
            }
            return null;
        }


        public IWebAppClientBehaviour CreateWebAppClient(string webAppName)
        {
            // Web apps share the app-name map, so a web app name is found only if its plugin
            // listed it in SupportedAppClients; unknown names give null.
            if (appClientBehaviourResponsibility.ContainsKey(webAppName))
            {
                return appClientBehaviourResponsibility[webAppName].CreateWebAppClient(webAppName);
            }
            return null;
        }


        public IAppServerBehaviour CreateAppServer(string appServerId)
        {
            // The first plugin in list order whose current ID list contains appServerId creates
            // the server; null if none does.
            foreach (var plugin in customs)
            {
                string[] pluginSupportedAppServerIds = plugin.SupportedAppServerIds;
                if (pluginSupportedAppServerIds != null)
                {
                    List<string> appServerIds = new List<string>
                        (
                           pluginSupportedAppServerIds
                        );

                    if (appServerIds.Contains(appServerId))
                    {
                        return plugin.CreateAppServer(appServerId);
                    }
                }
            }
            return null;
        }



        public AppConditionInfo[] SupportedAppConditions
        {
            get { return supportedAppCondition; }
        }

        public AppCommandInfo[] SupportedAppCommands
        {
            get { return supportedAppCommand; }
        }



        public List<IInternalAvalanchePlugin> PluginClasses
        {
            get { return customs; }
        }

        public AppDetails GetAppDetailsFor(string appName)
        {
            if(appClientBehaviourResponsibility.ContainsKey(appName))
            {
                var appDetails = appClientBehaviourResponsibility[appName].SupportedAppClients;

                // Details are read again from the owning plugin rather than from the cached array,
                // and the first entry with a matching name is returned.
                foreach (var ap in appDetails)
                {
                    if (ap.AppName == appName)
                    {
                        return ap;
                    }
                }
            }

            return null;

        }

        public void ClearAllDisposedObject()
        {
            customs.Foreach( custom => {
                custom.ClearAllDisposedObject();
            });

        }


        #region ISystemFeatureProvider Members

        public Set<SystemFeature> InstalledFeatures
        {
            get
            {
                Set<SystemFeature> installedFeatures = new Set<SystemFeature>();
                
                foreach (var plugin in customs)
                {
                    string name = plugin.PluginId;
                    string dllLocation = plugin.CustomDllLocation;

                    // Plugins whose ID is "Null Plugin" or that have no DLL location are skipped.
                    // For the rest, the DLL file's last write time becomes the feature's
                    // timestamp.
                    if (name != "Null Plugin" && !string.IsNullOrEmpty(dllLocation))
                    {
                        var lastUpdated = System.IO.File.GetLastWriteTime(dllLocation);
                        SystemFeature sf = new SystemFeature(name, lastUpdated);
                        installedFeatures.Add(sf);
                    }
                }

                return installedFeatures;
            }
        }

        #endregion
    }
}

/*
 * Gives the main domain a local IBuiltinAvalanchePlugin for one plugin DLL whose code runs in its
 * own AppDomain. The constructor takes a new domain from the pool and creates a
 * HostedAvalanchePluginInAppDomain inside it. It then initialises that object with the DLL path,
 * the internal type names, a log writer and a ScreenBoundProvider that the plugin side calls back
 * into. Almost every member forwards to the hosted object. Errors and PluginIcon convert the
 * results into local objects. Shutdown and a failed construction both go through
 * diposeCurrentDomain, which stops the hosted plugin and disposes the domain.
 */
using R3.Avalanche.Apps;
using R3.Avalanche.Plugin;
using R3.Avalanche.Plugin.Loader;
using R3.Avalanche.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;


namespace R3.Avalanche.Plugin
{
    internal delegate void handleFireEventInAppDomain(IBuiltinAvalanchePlugin customisation);

    public class PluginRuntimeEnvironment : Types.MarshalByRefObjectPersistent, IBuiltinAvalanchePlugin
    {
        HostedAvalanchePluginInAppDomain avalanchePluginInAppDomain = null;
        string dllPath;

        Types.AppDomainHost appDomainHost;

        public PluginRuntimeEnvironment(string dllPath)
        {
            try
            {
                // The file check runs before any domain is created, so a missing DLL costs no
                // AppDomain.
                if (!File.Exists(dllPath))
                {
                    throw new ArgumentException("The dll plugin doesn't exists.");
                }

                this.dllPath = dllPath;

                appDomainHost = Types.AppDomainPools.GetNewAppDomain();

                avalanchePluginInAppDomain =
                    appDomainHost.CreateObject<HostedAvalanchePluginInAppDomain>();

                // The ScreenBoundProvider is created in this domain, so the plugin's screen
                // queries are answered here.
                avalanchePluginInAppDomain.Initialize(ProductDetails.ApplicationName, dllPath, CustomizationHub.InternalTypesFullName, getLogWriter(), new ScreenBoundProvider());
            }
            catch(Exception ex)
            {
                // Any failure, including Initialize finding no plugin class, tears down the hosted
                // object and the domain before the exception is rethrown, so a failed constructor
                // leaves no domain behind.
                diposeCurrentDomain();
                throw ex;
            }
        }


        #region Error reporting

        public IList<String> Errors
        {
            get
            {
                // The remote errors are copied into a new local list, so callers get a snapshot
                // that does not change when more errors are logged.
                return new List<string>(avalanchePluginInAppDomain.Errors);
            }
        }
        #endregion

        public void SetDependentServices(Avalanche.Plugin.Utils.IScenarioInfoSource scenarioInfoSource)
        {
            this.avalanchePluginInAppDomain.SetDependentServices(scenarioInfoSource);
        }

        public ILogWriter getLogWriter()
        {
            return MyEventLog.Writer;
        }
        void diposeCurrentDomain()
        {
            try
            {
                // A Shutdown failure in the hosted object is reported and swallowed, so the domain
                // below is still disposed.
                if (avalanchePluginInAppDomain != null)
                {
                    avalanchePluginInAppDomain.Shutdown();
                    avalanchePluginInAppDomain = null;
                }
            }
            catch (Exception ex)
            {
                Devel.CriticalWriteException(ex);
            }

            // Both fields are set to null after use, which makes a repeated call do nothing.
            if (appDomainHost != null)
            {
                appDomainHost.Dispose();
                appDomainHost = null;
            }  
        }


        #region IAvalanchePlugin Members

        public void Startup()
        {
            avalanchePluginInAppDomain.Startup();
        }

        public void Shutdown()
        {
            diposeCurrentDomain();   
        }

        #endregion

        #region IAppClientBehaviour
        #region AppClient Class Related
        public AppDetails[] SupportedAppClients
        {
            get
            {
                return avalanchePluginInAppDomain.SupportedAppClients;
            }
        }


        public string[] SupportedAppServerIds
        {
            get { return avalanchePluginInAppDomain.SupportedAppServerIds; }
        }



        public IAppClientBehaviour CreateAppClient(string appName)
        {
            return avalanchePluginInAppDomain.CreateAppClient(appName);
        }


        #region WebAppClient Class Related
        public IWebAppClientBehaviour CreateWebAppClient(string webAppName)
        {
            return avalanchePluginInAppDomain.CreateWebAppClient(webAppName);
        }
        #endregion

        public IAppServerBehaviour CreateAppServer(string appServerId)
        {
            return avalanchePluginInAppDomain.CreateAppServer(appServerId);
        }
        #endregion

        #region AppCondition & AppCommand
        public AppConditionInfo[] SupportedAppConditions
        {
            get { return avalanchePluginInAppDomain.SupportedAppConditions; }
        }


        public AppCommandInfo[] SupportedAppCommands
        {
            get { return avalanchePluginInAppDomain.SupportedAppCommands; }
        }



        #endregion

        #endregion

        #region Plugin Details
        public string PluginId
        {
            get { return avalanchePluginInAppDomain.PluginId; }
        }

        public string PluginAuthor
        {
            get { return avalanchePluginInAppDomain.PluginAuthor; }
        }

        public string PluginVersion
        {
            get { return avalanchePluginInAppDomain.PluginVersion; }
        }

        public Image PluginIcon
        {
            get
            {
                // The icon crosses the domain boundary as bytes; null bytes mean no icon.
                byte[] imageInByteArray = avalanchePluginInAppDomain.PluginIconAsByteArray;

                if (imageInByteArray == null)
                {
                    return null;
                }

                try
                {
                    // A decoding failure is reported through Devel.CriticalWriteException and
                    // gives a null icon instead of an exception.
                    return ImageUtils.GetBitmapFromImageData(imageInByteArray);
                }
                catch (Exception ex)
                {
                    R3.Avalanche.Utils.Devel.CriticalWriteException(ex);
                }

                return null;
            }
        }
        #endregion

        public RestrictedAreaManager RestrictedAreaManager
        {
            get { return avalanchePluginInAppDomain.RestrictedAreaManager; }
        }


        public void ClearAllDisposedObject()
        {
            this.avalanchePluginInAppDomain.ClearAllDisposedObject();
        }
    }
}

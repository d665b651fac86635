/*
 * Adapts an IBuiltinAvalanchePlugin to IInternalAvalanchePlugin by forwarding most members to the
 * wrapped object unchanged. It replaces null client, condition and command arrays with empty ones,
 * and records the DLL location. When the wrapped object is a PluginRuntimeEnvironment, it also
 * exposes that environment's restricted-area manager and forwards disposed-object cleanup to it.
 * Shutdown is the only call whose exceptions are reported instead of thrown. PluginGroup relies on
 * the normalised arrays, because it enumerates them without null checks.
 */
using R3.Avalanche.Apps;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ID = R3.Avalanche.Plugin.IBuiltinAvalanchePlugin;


namespace R3.Avalanche.Plugin
{
    class AvalancheCustomisationWrapper : IInternalAvalanchePlugin
    {
        private string dllLocation;

        IBuiltinAvalanchePlugin customisation;
        public AvalancheCustomisationWrapper(IBuiltinAvalanchePlugin customisation, string dllLocation)
        {
            this.customisation = customisation;
            // A null location becomes "", which PluginGroup.InstalledFeatures treats the same as
            // no location, so no feature entry is made for it.
            this.dllLocation = dllLocation ?? "";
        }

        #region IAvalanchePlugin Members

        public IList<string> Errors
        {
            get { return customisation.Errors; }
        }

        public void SetDependentServices(Avalanche.Plugin.Utils.IScenarioInfoSource scenarioInfoSource)
        {
            customisation.SetDependentServices(scenarioInfoSource);
        }

        #region Plugin Details
        public string PluginId { get { return customisation.PluginId; } }
        public string PluginAuthor {  get { return customisation.PluginAuthor; } }
        public string PluginVersion {  get { return customisation.PluginVersion; } }
        public Image PluginIcon { get { return customisation.PluginIcon; } }
        #endregion

        #region AppClient Class Related
        public AppDetails[] SupportedAppClients
        {
            // Normalising null to an empty array lets callers enumerate the result directly;
            // SupportedWebAppDetails depends on this too.
            get { return customisation.SupportedAppClients ?? new AppDetails[] { }; }
        }


        public string[] SupportedAppServerIds
        {
            // This member is not normalised and may be null; PluginGroup checks for null before
            // using it.
            get { return customisation.SupportedAppServerIds; }
        }

        public IAppClientBehaviour CreateAppClient(string appName)
        {
            return customisation.CreateAppClient(appName);
        }

        #region WebAppClient Class Related
        public IWebAppClientBehaviour CreateWebAppClient(string webAppName)
        {
            return customisation.CreateWebAppClient(webAppName);
        }
        #endregion

        public IAppServerBehaviour CreateAppServer(string appServerId)
        {
            return customisation.CreateAppServer(appServerId);
        }
        #endregion


        #region AppCondition & AppCommand
        public AppConditionInfo[] SupportedAppConditions
        {
            get { return customisation.SupportedAppConditions ?? new AppConditionInfo[] { }; }
        }


        public AppCommandInfo[] SupportedAppCommands
        {
            get { return customisation.SupportedAppCommands ?? new AppCommandInfo[] { }; }
        }



        #endregion

        #region ISimulatedOS Class Related
        public string[] SupportedOSNames
        {
            // No simulated OS is offered: both this list and CreateSimulatedOS return null
            // regardless of the wrapped plugin.
            get { return null; }
        }

        public ISimulatedOS CreateSimulatedOS(string os_name)
        {
            return null; 
        }
        #endregion

        #endregion


        

        #region IInternalAvalanchePlugin Members

        public string CustomDllLocation
        { get { return this.dllLocation; } }

        #endregion
        #region IInternalAvalanchePlugin Members


        public AppDetails[] SupportedWebAppDetails
        {
            // Builds on the already normalised SupportedAppClients, so a plugin that reports null
            // clients yields an empty array here, not an exception.
            get { return this.SupportedAppClients.Filter( app_details => app_details.StartupType == AppStartUpType.WebApp ).ToArray(); }
        }

        #endregion

        #region IInternalAvalanchePlugin Members



        public Apps.RestrictedAreaManager RestrictedAreaManager
        {
            // Only a PluginRuntimeEnvironment carries a restricted-area manager; any other
            // IBuiltinAvalanchePlugin gives null.
            get { PluginRuntimeEnvironment pRuntimeEnvironment = this.customisation as PluginRuntimeEnvironment;
                        if (pRuntimeEnvironment != null)
                        {
                            return pRuntimeEnvironment.RestrictedAreaManager;
                        }
                        return null;
                    }
        }

        #endregion

        #region IInternalAvalanchePlugin Members

        public void ClearAllDisposedObject()
        {
            // For wrapped objects that are not a PluginRuntimeEnvironment, this call does nothing.
            PluginRuntimeEnvironment pRuntimeEnvironment = this.customisation as PluginRuntimeEnvironment;
            if (pRuntimeEnvironment != null)
            {
                pRuntimeEnvironment.ClearAllDisposedObject();
            }
                        
        }

        #endregion
        #region IInternalAvalanchePlugin Members

        public void Startup()
        {
            customisation.Startup();
        }

        public void Shutdown()
        {
            // An exception from the wrapped Shutdown goes to Devel.CriticalWriteException and is
            // swallowed, so a caller looping over several plugins still reaches the rest.
            try
            {
                customisation.Shutdown();
            }
            catch (Exception ex)
            {
                Devel.CriticalWriteException(ex);
            }
        }

        #endregion
    }
}

/*
 * Implements the agent cloud provider by forwarding each operation to a remote cloud management
 * node over WCF instead of touching the database, which is why IsDBDirect reports false. Every
 * public method opens a SpeedProfiler timing scope and hands a lambda to performAction.
 * performAction gets a proxy factory, opens a proxy, runs the lambda and disposes the proxy. Query
 * methods capture the remote result in a local variable from inside the lambda.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Cloud.CloudComponents;
using R3.Avalanche.Types;
using R3.Avalanche.Types.FuzzyTransferSystem;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Cloud
{
    public class CMAgentCloudProvider : IServerAgentCloudProvider
    {
        /// <summary>
        /// The delegate is called on every operation rather than once, so the target management
        /// node can change between calls; a null result turns the call into a no-op.
        /// </summary>
        Func<WCFProxyFactory<ICloudManagementNodeService>> defaultCloudManagementHandler;

        public CMAgentCloudProvider(Func<WCFProxyFactory<ICloudManagementNodeService>> defaultCloudManagementHandler)
        {
            this.defaultCloudManagementHandler = defaultCloudManagementHandler;
        }

        public bool IsDBDirect
        {
            get { return false; }
        }

        /// <summary>
        /// When no management node factory is available, the event is dropped without any error.
        /// </summary>
        public void LogCloudEvent(string agentId, string description)
        {
            using (new SpeedProfiler("CMAgentCloudProvider.LogCloudEvent"))
                performAction(cm => cm.LogCloudEvent(agentId, description));
        }


        public void HandleCloudNodeInitialising(CloudNodeInformation cloud_info)
        {
            using (new SpeedProfiler("CMAgentCloudProvider.HandleCloudNodeInitialising"))
            performAction(cm => cm.HandleCloudNodeInitialising(cloud_info));
        }

        public void HandleCloudNodeIsReady(
            CloudNodeInformation cloudInfo
            )
        {
            using (new SpeedProfiler("CMAgentCloudProvider.HandleCloudNodeIsReady"))
            performAction(cm =>  cm.HandleCloudNodeIsReady(cloudInfo));

        }


        public void SaveServerAgentInfo(ServerAgentInfo agentInfo)
        {
            using (new SpeedProfiler("CMAgentCloudProvider.SaveServerAgentInfo"))
            performAction(cm => cm.SaveServerAgentInfo(agentInfo));
        }


        public void SaveUtilisationLog(UtilisationLog log)
        {
            using (new SpeedProfiler("CMAgentCloudProvider.SaveUtilisationLog"))
            performAction(cm => cm.SaveUtilisationLog(log));

        }

        public List<WCFProxyFactory<ICloudManagementNodeService>> GetCloudManagements()
        {
            using (new SpeedProfiler("CMAgentCloudProvider.SaveUtilisationLog"))
            {
                List<WCFProxyFactory<ICloudManagementNodeService>> result = null;
                // The lambda assigns to the captured local; if no factory is available the lambda
                // never runs and null is returned.
                performAction(cm => result = cm.GetCloudManagements());
                return result;
            }
        }

        public void HandleCloudNodeCreationFailed(Guid provisionId, string creationFailureMessage)
        {
            using (new SpeedProfiler("CMAgentCloudProvider.HandleCloudNodeCreationFailed"))
            performAction(cm => cm.HandleCloudNodeCreationFailed(provisionId, creationFailureMessage));
        }

        public void HandleCloudNodeShutdown(string nodeId)
        {
            using (new SpeedProfiler("CMAgentCloudProvider.HandleCloudNodeShutdown"))
            performAction(cm => cm.HandleCloudNodeShutdown(nodeId));
        }

        public void HandleServerAgentShutdown(ServerAgentInfo currentInfo)
        {
            using (new SpeedProfiler("CMAgentCloudProvider.HandleServerAgentShutdown"))
            performAction(cm => cm.HandleServerAgentShutdown(currentInfo));
        }

        public CloudCentralData GetServiceData()
        {
            using (new SpeedProfiler("CMAgentCloudProvider.GetServiceData"))
            {
                CloudCentralData result = null;
                // Uses the same capture pattern, so the result is null when no management node
                // factory is available.
                performAction(cm => result = cm.GetServiceData() );
                return result;
            }
        }

        public void SaveNodeInfo(CloudNodeInformation nodeInfo)
        {
            using (new SpeedProfiler("CMAgentCloudProvider.HandleServerAgentShutdown"))
            performAction(cm => cm.SaveNodeInfo(nodeInfo) );
        }

        #region Private members

        
        /// <summary>
        /// Opens a fresh proxy for each call and disposes it afterwards, even if the action throws.
        /// Exceptions from the remote call are not caught here and reach the caller. When the
        /// delegate yields null, the action is skipped without notice.
        /// </summary>
        void performAction(Action<ICloudManagementNodeService> action)
        {
            var cloudManagementProxyFactory = defaultCloudManagementHandler();
            if (cloudManagementProxyFactory != null)
            using (var proxy = cloudManagementProxyFactory.NewProxy())
                action(proxy.Object);
        }

        #endregion
    }
}

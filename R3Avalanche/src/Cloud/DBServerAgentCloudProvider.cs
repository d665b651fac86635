/*
 * Implements the agent cloud provider by reading and writing the cloud database directly through
 * NHibernate, so IsDBDirect reports true. Each method opens its own short-lived session from the
 * shared factory; when it writes, it opens its own transaction and commits it before the session
 * closes. Some operations delegate to CloudLogic, passing either the open session or the factory
 * itself. GetCloudManagements turns stored management node records into live WCF proxies and keeps
 * only those that answer a ping.
 */
using System;
using System.Collections.Generic;
using System.Net;
using NHibernate;
using R3.Avalanche.Cloud.CloudComponents;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Cloud
{
    public class DBServerAgentCloudProvider : IServerAgentCloudProvider
    {


        /// <summary>
        /// The factory is the provider's only state; sessions are opened per call, so concurrent
        /// calls never share a session.
        /// </summary>
        ISessionFactory cloudSessionFactory;
        public DBServerAgentCloudProvider(ISessionFactory cloudSessionFactory)
        {
            this.cloudSessionFactory = cloudSessionFactory;
        }

        public bool IsDBDirect
        {
            get { return true; }
        }


        public void LogCloudEvent(string agentId, string description)
        {
            using (new SpeedProfiler("DBServerAgentCloudProvider.LogCloudEvent"))
            {
                // The timestamp is taken in UTC at the moment of logging rather than supplied by
                // the caller.
                CloudEventLog cloudEventLog = new CloudEventLog(agentId, DateTime.UtcNow, description);

                using (var cloudSession = cloudSessionFactory.OpenSession())
                {
                    using (var transaction = cloudSession.BeginTransaction())
                    {
                        cloudSession.Save(cloudEventLog);
                        transaction.Commit();
                    }
                }
            }
        }



        public void HandleCloudNodeInitialising(CloudNodeInformation cloud_info)
        {
            using (new SpeedProfiler("DBServerAgentCloudProvider.HandleCloudNodeInitialising"))
            {
                using (var session = cloudSessionFactory.OpenSession())
                {
                    // Only a session is opened here, with no transaction, so any transaction is up
                    // to CloudLogic.
                    CloudLogic
                        .HandleCloudNodeInitialising(session, cloud_info);
                }
            }
        }

        public void HandleCloudNodeIsReady(
            CloudNodeInformation cloudInfo
            )
        {
            using (new SpeedProfiler("DBServerAgentCloudProvider.HandleCloudNodeIsReady"))
            {
                CloudLogic
                .HandleCloudNodeIsReady(cloudSessionFactory, cloudInfo);
            }
        }


        public void SaveServerAgentInfo(ServerAgentInfo agentInfo)
        {
            using (new SpeedProfiler("DBServerAgentCloudProvider.SaveServerAgentInfo"))
            {
                CloudLogic
                .SaveServerAgentInfo(cloudSessionFactory, agentInfo);
            }
        }


        public void SaveUtilisationLog(UtilisationLog log)
        {
            using (new SpeedProfiler("DBServerAgentCloudProvider.SaveUtilisationLog"))
            {
                using (var session = cloudSessionFactory.OpenSession())
                {
                    using (var transaction = session.BeginTransaction())
                    {
                        session.Save(log);
                        transaction.Commit();
                    }
                }
            }
        }

        public List<WCFProxyFactory<ICloudManagementNodeService>> GetCloudManagements()
        {
            using (new SpeedProfiler("DBServerAgentCloudProvider.GetCloudManagements"))
            using (var session = cloudSessionFactory.OpenSession())
            {
                // Each active management record is converted and pinged in turn. Failures become
                // null and the filter drops them, so three records with one unreachable node yield
                // a list of two proxies.
                return StructureUtils.Filter(
                    StructureUtils.ConvertAll(CloudLogic.GetActiveCloudManagements(session), 
                    cm_info => convertInfoToProxy(cm_info)),
                    proxy => proxy != null);
            }
        }

        public void HandleCloudNodeCreationFailed(Guid provisionId, string creationFailureMessage)
        {
            using (var session = cloudSessionFactory.OpenSession())
            {
                using (var transaction = session.BeginTransaction())
                {
                    // The provision is expected to exist; only its failure message is overwritten
                    // before the update is committed.
                    var provision = session.Get<CloudNodeProvision>(provisionId);
                    provision.CreationFailureMessage = creationFailureMessage;
                    session.Update(provision);
                    transaction.Commit();
                }
            }
        }


        public void HandleCloudNodeShutdown(string nodeId)
        {
            using (var cloudSession = cloudSessionFactory.OpenSession())
            using (var transaction = cloudSession.BeginTransaction())
            {
                var nodeInfo = cloudSession.Get<CloudNodeInformation>(nodeId);
                // An unknown node id returns before Commit, so the transaction is disposed
                // uncommitted and nothing is written.
                if (null == nodeInfo)
                    return;

                // The node is flagged as destroyed rather than deleted, so its record stays in the
                // database.
                nodeInfo.IsDestroyed = true;
                cloudSession.Update(nodeInfo);
                transaction.Commit();
            }
        }

        public void HandleServerAgentShutdown(ServerAgentInfo currentInfo)
        {
            using (var cloudSession = cloudSessionFactory.OpenSession())
            {
                using (var transaction = cloudSession.BeginTransaction())
                {
                    // Update attaches the caller's object to this new session and writes its whole
                    // current state.
                    cloudSession.Update(currentInfo);
                    transaction.Commit();
                }
            }
        }

        public CloudCentralData GetServiceData()
        {
            using (var cloudSession = cloudSessionFactory.OpenSession())
            {
                var data = cloudSession.Get<CloudCentralData>(CloudCentralData.SINGLETON_ID);
                // When no record exists under the singleton id, a new one with a fresh random
                // UniqueId is saved in its own transaction and returned.
                if (null == data)
                {
                    data = new CloudCentralData();
                    data.UniqueId = Guid.NewGuid();
                    using (var transaction = cloudSession.BeginTransaction())
                    {
                        cloudSession.Save(data);
                        transaction.Commit();
                    }
                }
                return data;
            }
        }

        public void SaveNodeInfo(CloudNodeInformation nodeInfo)
        {
            using (var session = cloudSessionFactory.OpenSession())
            {
                using (var transaction = session.BeginTransaction())
                {
                    // SaveOrUpdate inserts or updates depending on whether NHibernate treats the
                    // object as new, so callers can pass either a fresh node or a previously
                    // stored one.
                    session.SaveOrUpdate(nodeInfo);
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Returns a proxy only after a Ping round trip succeeds. Any failure in parsing the
        /// address, building the proxy or pinging is logged, and the channel is reported faulty if
        /// a proxy was built. Null is then returned for the caller to filter out.
        /// </summary>
        static WCFProxyFactory<ICloudManagementNodeService> convertInfoToProxy(CloudManagementInfo cmInfo)
        {
            WCFProxyFactory<ICloudManagementNodeService> proxy = null;
            try
            {
                // IPAddress.Parse throws on a malformed address string, and the catch below turns
                // that into a null result.
                var address = cmInfo.IPAddress;
                var port = cmInfo.WCFPort;
                proxy = WCFClientBuilder.CreateProxy<ICloudManagementNodeService>(new IPEndPoint(IPAddress.Parse(address), port), CloudConstants.CLOUD_MANAGEMENT_NODE_INTERFACE);
                using (var objProxy = proxy.NewProxy())
                {
                    objProxy.Object.Ping();
                }
                return proxy;
            }
            catch (Exception ex)
            {
                Devel.CriticalWriteException(ex);
                if (null != proxy)
                    proxy.NotifyFaultyChannel();
            }
            return null;
        }

    }
}

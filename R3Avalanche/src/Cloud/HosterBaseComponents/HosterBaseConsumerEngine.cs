/*
 * Client-side counterpart of the hosted engine. It waits until the allocated node advertises a
 * "WCFReference" entry, builds a proxy of T from it and passes the proxy to the registered ready
 * callback. Each server update is handled under processLock, and a failed provision is reported
 * through the failure callback instead. Only the first entry of each list is examined. The proxy
 * is built once, until RegisterObjectReadyCallback clears CloudObject.
 */
using R3.Avalanche.Cloud.Addon.CloudObjects;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using System;
using System.Collections.Generic;
using System.Runtime.Remoting;

namespace R3.Avalanche.Cloud.HosterBaseComponents
{
    public abstract class HosterBaseConsumerEngine<T, TCallback> : ICloudObjectSource<T, TCallback>, ICloudConsumerEngine, IDisposable
        where T : class
        where TCallback : class
    {
        public T CloudObject { get; private set; }

        public TCallback CallbackObject { get; private set; }

        private ICloudConsumer container;

        private Action<T> objectReadyCallback;
        private Action<string> objectFailedCallback;
        private object processLock = new object();
        public abstract string CapabilityId { get; }

        public void RegisterObjectReadyCallback(Action<T> objectReadyCallback, Action<string> objectFailedCallback)
        {
            // Clearing CloudObject lets the next server update build a fresh proxy and call the
            // new callback.
            this.CloudObject = default(T);
            this.objectReadyCallback = objectReadyCallback;
            this.objectFailedCallback = objectFailedCallback;
        }

        public void Start(ICloudConsumer container)
        {
            this.container = container;
        }

        public void Stop()
        {
        }

        public void HandleAllocatedServersChanged(List<CloudNodeProvision> activeProvisions, List<CloudNodeProvision> creationFailedProvisions)
        {
            lock (processLock)
            {
                // Failures take priority. If any creation failed, the first failure message is
                // reported and active provisions are ignored.
                if (creationFailedProvisions.Count > 0)
                {
                    var failureInfo = creationFailedProvisions[0];
                    handleObjectCreationFailed(failureInfo.CreationFailureMessage);
                    return;
                }

                if (activeProvisions.Count > 0)
                {
                    var nodeInfo = activeProvisions[0].ExistingNode;
                    if (nodeInfo == null)
                        return; // still initialising - ignore

                    var customInfo = nodeInfo.CustomInformation;

                    // The null check on CloudObject turns later updates into no-ops, so the ready
                    // callback fires once per registration.
                    if (customInfo.ContainsKey("WCFReference") && this.CloudObject == null)
                    {
                        // create proxy
                        using (new SpeedProfiler("HosterBaseConsumerEngine.HandleAllocatedServersChanged() - WCF Creating proxy"))
                        {
                            var wcfReference = (WCFServiceReference)SmartSerializeUtils.FromText(customInfo["WCFReference"]);
                            // Only object as TCallback is supported. Any other callback type
                            // throws here, before a proxy is created.
                            if (typeof(TCallback) != typeof(object))
                            {
                                Devel.DebuggerBreak();
                                throw new NotImplementedException("The client should always create the callback object");
                            }
                            this.CloudObject = new WcfConnector<T>(wcfReference).Proxy;
                        }
                        handleObjectReceived();
                    }
                }
            }
        }

        private void handleObjectCreationFailed(string creationFailureMessage)
        {
            if (this.objectFailedCallback != null)
            {
                objectFailedCallback(creationFailureMessage);
            }
        }

        private void handleObjectReceived()
        {
            if (this.objectReadyCallback != null)
            {
                this.objectReadyCallback(CloudObject);
            }
        }

        /// <summary>
        /// Clearing the callbacks stops further notifications; CloudObject is left as it is.
        /// </summary>
        public void Dispose()
        {
            this.objectFailedCallback = null;
            this.objectReadyCallback = null;
        }
    }

    public abstract class HosterBaseConsumerEngine<T> : HosterBaseConsumerEngine<T, object>, ICloudObjectSource<T>
        where T : class
    {
    }
}

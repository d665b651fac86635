/*
 * Base for an engine running inside a cloud node that publishes one object of type T over WCF and
 * advertises how to reach it. Initialise takes the shared engine data from the domain's
 * preinitialised objects, or creates new data, and then lets the subclass read its parameters.
 * Start, under syncRoot, gets the object from the subclass, sets it as the wrapper's value and
 * runs the subclass start. It then stores the publishing reference as text under "WCFReference" in
 * CustomInformation, which consumers read to connect. Stop runs the subclass stop, disposes the
 * engine data and clears that information.
 */
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using System;
using System.Collections.Generic;
using System.Runtime.Remoting;

namespace R3.Avalanche.Cloud.HosterBaseComponents
{
    public abstract class HosterBaseCloudNodeEngine<T, TCallback> : ICloudNodeEngine
        where T : class
        where TCallback : class
    {
        public const string HOSTER_ENGINE_DATA_CACHE = "HOSTER_ENGINE_DATA_CACHE";

        protected ICloudNode container;

        public HosterBaseCloudNodeEngineData<T, TCallback> engineData;

        /// <summary>
        /// Initialise the node engine with any information provided to it by the node.
        /// </summary>
        public void Initialise(ICloudNode container, Dictionary<string, string> setupParameter, DomainPreinitialiseObject domainInitObject)
        {
            this.container = container;

            // use preinitialised object 
            object engineDataPreInitObj;
            if (domainInitObject.PreinitialisedObjects.TryGetValue(HOSTER_ENGINE_DATA_CACHE, out engineDataPreInitObj))
            {
                // Because the cast uses as, a cached entry of a different generic type gives null
                // instead of throwing.
                this.engineData = engineDataPreInitObj as HosterBaseCloudNodeEngineData<T,TCallback>;
            }
            else
            {
                // normal behaviour outside appdomain split
                this.engineData = new HosterBaseCloudNodeEngineData<T, TCallback>();
            }
            
            // setParameters runs after engineData is assigned, so subclasses can use it there.
            setParameters(setupParameter, domainInitObject);
        }

        protected abstract void setParameters(Dictionary<string, string> setupParameter, DomainPreinitialiseObject domainInitObject);

        protected WCFMultiHoster sharedPublisher
        {
            get
            {
            	return this.engineData.WcfPublisher;
            }
        }

        /// <summary>
        /// Subclasses build the object to publish here. It is called under syncRoot, during Start.
        /// </summary>
        protected abstract void getPublishedObject(Action<string> setInitMessage, out T wcfObject);

        protected Dictionary<string, string> customInformation = new Dictionary<string, string>();

        public Dictionary<string, string> CustomInformation
        {
            get
            {
                lock (syncRoot)
                {
                    // A copy is returned under the lock, so callers can enumerate it while Start
                    // or Stop changes the original.
                    return new Dictionary<string, string>(customInformation);
                }
            }
        }

        public void Start(Action<string> setInitMessage)
        {
            lock (syncRoot)
            {
                setInitMessage("Starting up");
                T wcfObject;
                using (new SpeedProfiler("HosterBaseCloudNodeEngine.Start() ----- getPublishedObject"))
                {
                    this.getPublishedObject(setInitMessage, out wcfObject);
                }

                using (new SpeedProfiler("HosterBaseCloudNodeEngine.Start() ----- publish wcf object"))
                {
                    // The service was published with HostingWrapperProxy.Proxy, so the object
                    // reaches callers through this wrapper rather than being published directly.
                    this.engineData.HostingWrapperProxy.Value = wcfObject;
                }

                // carry out engine specific initialisation
                setInitMessage("Preparing environment");
                using (new SpeedProfiler("HosterBaseCloudNodeEngine.Start() ----- custom start"))
                {
                    start(setInitMessage);
                }

                setInitMessage("Please wait");
                using (new SpeedProfiler("HosterBaseCloudNodeEngine.Start() ----- waiting for wcf publishing task to finish"))
                {
                    // The reference is the result of the PublishService call given to the
                    // AsyncVariable. It is stored under WCFReference, the key consumers check
                    // before building their proxy.
                    customInformation["WCFReference"] = this.engineData.HostingReference.Value.ToText();
                }
            }
        }

        protected void logCloudEvent(string description)
        {
            this.container.LogCloudEvent(description);
        }

        protected abstract void start(Action<string> setInitMessage);

        protected abstract void stop();

        public void Stop()
        {
            lock (syncRoot)
            {
                try
                {
                    // Errors from the subclass stop are logged and do not prevent the disposal and
                    // clearing below.
                    this.stop();
                }
                catch (Exception ex)
                {
                    Devel.CriticalWriteException(ex);
                }

                if (this.engineData != null)
                {
                    this.engineData.Dispose();
                    // engineData is nulled so that a repeated Stop does not dispose it again.
                    this.engineData = null;
                }
                this.customInformation.Clear();
            }
        }

        protected object syncRoot = new object();
        public abstract string CapabilityId { get; }

        public abstract DateTime LastUsageTime { get; }

        public abstract string GetNodeStatus();

        public abstract string GetLogRelativePath();
    }

    /// <summary>
    /// Shorthand for engines with no callback contract; they use object as TCallback.
    /// </summary>
    public abstract class HosterBaseCloudNodeEngine<T> : HosterBaseCloudNodeEngine<T, object>
        where T : class
    {
    }
}

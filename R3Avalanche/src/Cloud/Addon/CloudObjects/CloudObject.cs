/*
 * Wraps a remote object of type T, plus a callback object of type TCallback, that is obtained
 * asynchronously and reports its lifecycle through three events. Activate picks the path from the
 * CloudObjectInfo source type. The service path builds a CloudConsumer, registers ready and
 * failure callbacks on the consumer's custom engine, then starts the consumer. The live-reference
 * path always ends in failure. Ready and failure both set state before raising their event, so
 * handlers can read Value, CallbackObject or CreationFailedMessage, and Dispose clears the
 * handlers and disposes the consumer.
 */
using System;
using System.ServiceModel;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Cloud.Addon.CloudObjects
{
    public class CloudObject<T, TCallback> where T:class where TCallback:class
    {

        /// <summary>
        /// Created only by the service path in Activate and nulled by Dispose; objectSource and
        /// ServiceStatus both read it.
        /// </summary>
        private CloudConsumer consumer;
        private ICloudCustomFactory customFactory;
        private WCFProxyFactory<ICloudManagementConsumerService> cloudManagement;
        private CloudObjectInfo<T, TCallback> objectInfo;

        public event Action<CloudObject<T, TCallback>> OnObjectFailed;
        public event Action<CloudObject<T, TCallback>> OnObjectReady;
        public event Action<CloudObject<T, TCallback>> OnServiceStatusChanged;


        public T Value { get; private set; }

        public TCallback CallbackObject { get; private set; }

        public Object Tag { get; set; }

        public string CreationFailedMessage { get; private set; }

        /// <summary>
        /// An empty message counts as not failed, so a failure reported with "" still fires
        /// OnObjectFailed but leaves IsFailed false.
        /// </summary>
        public bool IsFailed { get { return !String.IsNullOrEmpty(CreationFailedMessage); } }

        public bool IsReady { get; private set; }


        public CloudObject(CloudObjectInfo<T, TCallback> objectInfo, ICloudCustomFactory customFactory, WCFProxyFactory<ICloudManagementConsumerService> cloudManagement)
            :this(objectInfo, customFactory, cloudManagement, null)
        {
            
        }

        public CloudObject(CloudObjectInfo<T, TCallback> objectInfo, ICloudCustomFactory customFactory, WCFProxyFactory<ICloudManagementConsumerService> cloudManagement, Object tag)
        {
            this.customFactory = customFactory;
            this.cloudManagement = cloudManagement;

            this.objectInfo = objectInfo;
            this.Tag = tag;
        }

        /// <summary>
        /// Subscribe to the events before calling this. Live-reference failures arrive through
        /// OnObjectFailed, while exceptions on the service path are logged and rethrown to the
        /// caller. A source type other than the two handled throws ArgumentOutOfRangeException.
        /// </summary>
        public void Activate(TCallback callback = null)
        {
            Devel.CriticalWriteLine("CloudObject Init - Activating");

            switch (objectInfo.SourceType)
            {
                case CloudObjectInfoSource.CloudService:
                    getValueFromService(callback);
                    break;
                case CloudObjectInfoSource.WCFLiveReference:
                    getValueFromLiveReference(callback);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Every exception here, including the NotSupportedException raised on each call, becomes a
        /// failure message through handleObjectFailed, so callers see OnObjectFailed instead of an
        /// exception.
        /// </summary>
        void getValueFromLiveReference(TCallback callback)
        {
            try
            {
                if (callback == null)
                {
                    Devel.DebuggerBreak();
                }

                throw new NotSupportedException("Live references are not supported.");
            }
            catch (Exception ex)
            {
                handleObjectFailed(ex.ToString());
            }
        }
        
        private void getValueFromService(TCallback callback)
        {
            try
            {
                consumer = new CloudConsumer(customFactory, objectInfo.ServiceId, cloudManagement);
                // objectSource casts consumer.CustomEngine, so it needs the consumer assigned on
                // the line above. The callbacks and the status handler are attached before Start
                // so that notifications raised once the consumer runs reach this object.
                objectSource.RegisterObjectReadyCallback(handleCloudServiceObjectIsReady, handleObjectFailed);
            
                consumer.OnServiceStatusChanged += handleConsumerOnServiceStatusChanged;
                consumer.Start();
            }
            catch (Exception e)
            {
                Devel.DebuggerBreak();
                Devel.CriticalWriteException(e);
                throw e;
            }
        }

        /// <summary>
        /// Throws NullReferenceException while consumer is null (before Activate or after Dispose),
        /// and InvalidCastException if the engine does not implement ICloudObjectSource&lt;T,
        /// TCallback&gt;.
        /// </summary>
        private ICloudObjectSource<T, TCallback> objectSource
        {
            get { return (ICloudObjectSource<T, TCallback>)consumer.CustomEngine; }
        }

        /// <summary>
        /// Null until the service path has created a consumer, and again after Dispose.
        /// </summary>
        public CloudServiceStatus ServiceStatus
        {
            get { return consumer == null ? null : consumer.ServiceStatus; }
        }

        private void handleConsumerOnServiceStatusChanged()
        {
            if (OnServiceStatusChanged != null)
            {
                OnServiceStatusChanged(this);
            }
        }

        /// <summary>
        /// Handler exceptions are logged and swallowed, so a failing subscriber does not propagate
        /// back to whoever reported the failure.
        /// </summary>
        private void handleObjectFailed(string errorMessage)
        {
            try
            {
                this.CreationFailedMessage = errorMessage;
                if (OnObjectFailed != null)
                {
                    OnObjectFailed(this);
                }
            }
            catch (Exception e)
            {
                Devel.CriticalWriteException(e);
            }
        }




        /// <summary>
        /// The IsReady guard turns repeated ready notifications into no-ops, so OnObjectReady fires
        /// at most once. Value and CallbackObject are read from the engine, not from the
        /// cloudObject argument. IsReady is set before the event so handlers see a ready object.
        /// </summary>
        public void handleCloudServiceObjectIsReady(T cloudObject)
        {
            if (this.IsReady) return;

            Devel.CriticalWriteLine("CloudObject Init - Received CloudObject");

            ICloudObjectSource<T, TCallback> objectSource = this.objectSource;

            this.Value = objectSource.CloudObject;
            this.CallbackObject = objectSource.CallbackObject;

            this.IsReady = true;

            fireOnObjectReady();
        }

        private void fireOnObjectReady()
        {
            try
            {
                if (OnObjectReady != null)
                {
                    OnObjectReady(this);
                }
            }
            catch (Exception ex)
            {
                Devel.CriticalWriteException(ex);
            }
        }

        /// <summary>
        /// A second call skips the consumer branch because consumer is nulled after disposal.
        /// Afterwards ServiceStatus returns null.
        /// </summary>
        public void Dispose()
        {
            this.OnServiceStatusChanged = null;
            this.objectInfo = null;
            this.Value = null;
            this.OnObjectReady = null;
            this.OnObjectFailed = null;

            if(this.consumer != null)
            {
                this.consumer.Dispose();
                this.consumer = null;
            }
        }

        public static readonly TimeSpan TIMEOUT_INTERVAL_MSEC = TimeSpan.FromMinutes(5);

        public CloudObjectInfo<T, TCallback> ObjectInfo { get { return objectInfo; } }
    }
}

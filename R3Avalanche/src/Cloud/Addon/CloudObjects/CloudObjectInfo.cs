/*
 * Serializable description of where a CloudObject gets its value: either a cloud service id or a
 * WCF live reference, with SourceType telling which one is set.
 */
using System;
using R3.Avalanche.Types;

// ReSharper disable once CheckNamespace

namespace R3.Avalanche.Cloud.Addon.CloudObjects
{
    [Serializable]
    public class CloudObjectInfo<T, TCallback> where T:class where TCallback:class
    {
        public CloudObjectInfoSource SourceType { get; private set; }

        public String ServiceId { get; private set; }

        public WCFServiceReference LiveReference { get; private set; }

        public static CloudObjectInfo<T, TCallback> CreateFromService(String serviceId)
        {
            return new CloudObjectInfo<T, TCallback>(CloudObjectInfoSource.CloudService, serviceId, null);
        }

        public static CloudObjectInfo<T, TCallback> FromLiveReference(WCFServiceReference liveReference)
        {
            return new CloudObjectInfo<T, TCallback>(CloudObjectInfoSource.WCFLiveReference, null, liveReference);
        }

        /// <summary>
        /// Private, so instances come only from the two factories. Each factory sets SourceType and
        /// leaves the other source field null, and CloudObject.Activate branches on SourceType.
        /// </summary>
        private CloudObjectInfo(CloudObjectInfoSource sourceType, string serviceId, WCFServiceReference liveReference)
        {
            SourceType = sourceType;
            ServiceId = serviceId;
            LiveReference = liveReference;
        }
    }
}

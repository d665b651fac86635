/*
 * Capability-specific engine that is started with its ICloudConsumer container. When the allocated
 * servers change, it receives the active provisions and the provisions whose creation failed.
 */
using System;
using System.Collections.Generic;

namespace R3.Avalanche.Cloud
{
    public interface ICloudConsumerEngine : IDisposable
    {
        string CapabilityId { get; }

        void Start(ICloudConsumer container);
        void Stop();

        void HandleAllocatedServersChanged(List<CloudNodeProvision> activeProvisions, List<CloudNodeProvision> creationFailedProvisions);
    }
}

/*
 * Consumer-side cloud host: it is started and stopped, exposes its custom engine, and holds a
 * settable proxy factory for the cloud management consumer service.
 */
using System;
using R3.Avalanche.Types;

namespace R3.Avalanche.Cloud
{
    public interface ICloudConsumer : IDisposable
    {
        void Start();
        void Stop();

        ICloudConsumerEngine CustomEngine { get; }

        WCFProxyFactory<ICloudManagementConsumerService> CloudManagement { get; set; }
    }
}

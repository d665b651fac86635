/*
 * Builds client proxies for hosted services and keeps the ChannelFactory behind them in one static
 * dictionary that all threads share. The key is made of the contract type, the address, the preset
 * and, for duplex channels, the callback type. CreateNewClientChannel reuses a cached factory
 * unless it is missing or faulted, and returns a new channel from it on each call.
 * NotifyFaultyChannel aborts and drops the factories cached under a contract, address and preset,
 * whatever their callback, so the next CreateNewClientChannel builds them again.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Client channels to hosted services, with one channel factory kept per contract, address and
    /// preset; a factory reported faulty is dropped and made anew on the next call.
    /// </summary>
    public static class ChannelFactoryUtils
    {
        private static readonly Dictionary<string, ChannelFactory> factories = new Dictionary<string, ChannelFactory>();

        private static string key<T>(string serviceAddress, WCFHosterPreset preset)
        {
            // The preset goes in through its ToString. For example, contract Ns.IFoo, address A
            // and preset P give the key "Ns.IFoo|A|P".
            return typeof(T).FullName + "|" + serviceAddress + "|" + preset;
        }

        public static T CreateNewClientChannel<T, TCallback>(string serviceAddress, WCFHosterPreset preset, TCallback callback)
            where T : class
            where TCallback : class
        {
            ChannelFactory factory;
            // A null callback appends an empty segment. Simplex and duplex factories for the same
            // endpoint therefore get different keys, and the cast below always meets the factory
            // type it expects.
            string factoryKey = key<T>(serviceAddress, preset) + "|" + (callback == null ? "" : typeof(TCallback).FullName);
            lock (factories)
            {
                // Building happens under the lock, so two threads never make two factories for one
                // key. A faulted factory is overwritten in place, while channels are created
                // outside the lock.
                if (!factories.TryGetValue(factoryKey, out factory) || factory.State == CommunicationState.Faulted)
                {
                    Binding binding;
                    IEndpointBehavior behaviour;
                    NetworkConstants.GetDefaultWCFSettings(preset, out binding, out behaviour);
                    var address = new EndpointAddress(serviceAddress);
                    factory = callback == null
                        ? new ChannelFactory<T>(binding, address)
                        : new DuplexChannelFactory<T>(typeof(TCallback), binding, address);
                    if (behaviour != null)
                        factory.Endpoint.Behaviors.Add(behaviour);
                    factories[factoryKey] = factory;
                }
            }
            if (callback == null)
                return ((ChannelFactory<T>)factory).CreateChannel();
            // A non-null callback always led to a DuplexChannelFactory<T> under this key. Each
            // channel gets its own InstanceContext around the callback.
            return ((DuplexChannelFactory<T>)factory).CreateChannel(new InstanceContext(callback));
        }

        public static void NotifyFaultyChannel<T>(string serviceAddress, WCFHosterPreset preset)
        {
            string prefix = key<T>(serviceAddress, preset);
            lock (factories)
            {
                // The keys are copied into a list first, because removing entries from the
                // dictionary while enumerating its Keys would throw.
                foreach (var factoryKey in new List<string>(factories.Keys))
                {
                    // The prefix stops after the preset, so the simplex key and each duplex key
                    // with any callback type all match.
                    if (!factoryKey.StartsWith(prefix)) continue;
                    factories[factoryKey].Abort();
                    factories.Remove(factoryKey);
                }
            }
        }
    }
}

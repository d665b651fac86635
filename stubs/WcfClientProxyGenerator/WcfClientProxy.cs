// Stand-in for WcfClientProxyGenerator (WcfClientProxyGenerator.dll), which is not served. Written from its
// callers in R3Avalanche (Types/DefaultProxyManager.cs, Utils/WCFConfigurator.cs): WcfClientProxy.Create
// builds a proxy of the service contract; each call goes through a channel of WCF's ChannelFactory (or
// DuplexChannelFactory with a callback), and is retried on a new channel for the exception types named
// by RetryOnException, up to the retry count of its method.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Castle.DynamicProxy;

namespace WcfClientProxyGenerator
{
    /// <summary>
    /// The callback object of a duplex proxy.
    /// </summary>
    public class InstanceContext<TCallback>
    {
        public InstanceContext(TCallback implementation)
        {
            Context = new InstanceContext(implementation);
        }

        public InstanceContext Context { get; private set; }
    }

    public class InvokeInfo
    {
        public string MethodName { get; set; }
        public object[] Parameters { get; set; }
    }

    public class OnInvokeHandlerArguments : EventArgs
    {
        public Type ServiceType { get; set; }
        public InvokeInfo InvokeInfo { get; set; }
    }

    public class OnExceptionHandlerArguments : EventArgs
    {
        public Type ServiceType { get; set; }
        public InvokeInfo InvokeInfo { get; set; }
        public Exception Exception { get; set; }
    }

    public delegate void OnInvokeHandler(object sender, OnInvokeHandlerArguments args);

    public delegate void OnExceptionHandler(object sender, OnExceptionHandlerArguments args);

    public interface IProxyConfigurator
    {
        ChannelFactory ChannelFactory { get; }
        void SetEndpoint(Binding binding, EndpointAddress endpointAddress);
        void SetEndpoint<TCallback>(Binding binding, EndpointAddress endpointAddress, InstanceContext<TCallback> callbackInstance);
    }

    public interface IRetryingProxyConfigurator : IProxyConfigurator
    {
        void RetryOnException<TException>() where TException : Exception;
        void RetryFailureExceptionFactory(Func<int, Exception, InvokeInfo, Exception> factory);
        void NonRetryFailureExceptionFactory(Func<Exception, InvokeInfo, Exception> factory);
        void SetDefaultRetryCount(int retryCount);
        void SetMaximumRetriesForMethod(string methodName, int retryCount);

        event OnInvokeHandler OnBeforeInvoke;
        event OnExceptionHandler OnException;
        event Action BeforeMethodRetryOnNewChannel;
        event Action OnConnectionLost;
    }

    public static class WcfClientProxy
    {
        private static readonly ProxyGenerator generator = new ProxyGenerator();

        /// <summary>
        /// The configuration must set an endpoint.
        /// </summary>
        public static TService Create<TService>(Action<IRetryingProxyConfigurator> configure) where TService : class
        {
            var configurator = new RetryingProxy<TService>();
            configure(configurator);
            if (configurator.ChannelFactory == null)
                throw new InvalidOperationException("No endpoint was set for " + typeof(TService).Name);
            return generator.CreateInterfaceProxyWithoutTarget<TService>(configurator);
        }
    }

    internal class RetryingProxy<TService> : IRetryingProxyConfigurator, IInterceptor where TService : class
    {
        private readonly List<Type> retryExceptionTypes = new List<Type>();
        private readonly Dictionary<string, int> retriesPerMethod = new Dictionary<string, int>();
        private readonly object channelLock = new object();
        private Func<int, Exception, InvokeInfo, Exception> retryFailureFactory;
        private Func<Exception, InvokeInfo, Exception> nonRetryFailureFactory;
        private int defaultRetryCount;
        private Func<TService> createChannel;
        private TService channel;

        public ChannelFactory ChannelFactory { get; private set; }

        public event OnInvokeHandler OnBeforeInvoke;
        public event OnExceptionHandler OnException;
        public event Action BeforeMethodRetryOnNewChannel;
        public event Action OnConnectionLost;

        public void SetEndpoint(Binding binding, EndpointAddress endpointAddress)
        {
            var factory = new ChannelFactory<TService>(binding, endpointAddress);
            ChannelFactory = factory;
            createChannel = factory.CreateChannel;
        }

        public void SetEndpoint<TCallback>(Binding binding, EndpointAddress endpointAddress, InstanceContext<TCallback> callbackInstance)
        {
            var factory = new DuplexChannelFactory<TService>(callbackInstance.Context, binding, endpointAddress);
            ChannelFactory = factory;
            createChannel = factory.CreateChannel;
        }

        public void RetryOnException<TException>() where TException : Exception
        {
            retryExceptionTypes.Add(typeof(TException));
        }

        public void RetryFailureExceptionFactory(Func<int, Exception, InvokeInfo, Exception> factory)
        {
            retryFailureFactory = factory;
        }

        public void NonRetryFailureExceptionFactory(Func<Exception, InvokeInfo, Exception> factory)
        {
            nonRetryFailureFactory = factory;
        }

        public void SetDefaultRetryCount(int retryCount)
        {
            defaultRetryCount = retryCount;
        }

        public void SetMaximumRetriesForMethod(string methodName, int retryCount)
        {
            retriesPerMethod[methodName] = retryCount;
        }

        public void Intercept(IInvocation invocation)
        {
            var info = new InvokeInfo { MethodName = invocation.Method.Name, Parameters = invocation.Arguments };
            OnBeforeInvoke?.Invoke(this, new OnInvokeHandlerArguments { ServiceType = typeof(TService), InvokeInfo = info });

            int retries;
            if (!retriesPerMethod.TryGetValue(info.MethodName, out retries))
                retries = defaultRetryCount;

            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    invocation.ReturnValue = invocation.Method.Invoke(getChannel(), invocation.Arguments);
                    return;
                }
                catch (TargetInvocationException wrapped)
                {
                    Exception exception = wrapped.InnerException;
                    OnException?.Invoke(this, new OnExceptionHandlerArguments { ServiceType = typeof(TService), InvokeInfo = info, Exception = exception });
                    // Only exception types registered with RetryOnException are retried in this
                    // stub. WcfClientProxyGenerator also retries some communication exceptions by
                    // default, such as EndpointNotFoundException and ServerTooBusyException.
                    if (!retryExceptionTypes.Any(type => type.IsInstanceOfType(exception)))
                        throw nonRetryFailureFactory != null ? nonRetryFailureFactory(exception, info) : exception;

                    dropChannel();
                    if (attempt >= retries)
                        throw retryFailureFactory != null ? retryFailureFactory(attempt + 1, exception, info) : exception;
                    // The next attempt starts at once. WcfClientProxyGenerator waits between
                    // attempts by a delay policy, which this stub does not have.
                    BeforeMethodRetryOnNewChannel?.Invoke();
                }
            }
        }

        private TService getChannel()
        {
            lock (channelLock)
            {
                if (channel == null)
                {
                    channel = createChannel();
                    ((ICommunicationObject)channel).Open();
                }
                return channel;
            }
        }

        /// <summary>
        /// A failed channel is aborted; the next call opens a new one.
        /// </summary>
        private void dropChannel()
        {
            lock (channelLock)
            {
                if (channel == null) return;
                var communicationObject = (ICommunicationObject)channel;
                bool wasOpen = communicationObject.State == CommunicationState.Opened || communicationObject.State == CommunicationState.Faulted;
                communicationObject.Abort();
                channel = null;
                if (wasOpen) OnConnectionLost?.Invoke();
            }
        }
    }
}

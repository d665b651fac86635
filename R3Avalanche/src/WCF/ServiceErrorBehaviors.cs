/*
 * Two service behaviors that act when a host applies its dispatch behaviors, touching each
 * ChannelDispatcher among the host's dispatchers. ErrorLoggerHandler adds itself as an error
 * handler that logs errors and leaves the fault as it is. WCFErrorHandlingBehavior turns on
 * exception details in faults. Neither behavior adds binding parameters or validates the
 * description.
 */
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Service behavior that logs every error a hosted service's channels raise.
    /// </summary>
    public class ErrorLoggerHandler : IServiceBehavior, IErrorHandler
    {
        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcherBase dispatcherBase in serviceHostBase.ChannelDispatchers)
            {
                var dispatcher = dispatcherBase as ChannelDispatcher;
                // Only a ChannelDispatcher has ErrorHandlers and IncludeExceptionDetailInFaults;
                // other entries in the collection are skipped.
                if (dispatcher != null)
                    dispatcher.ErrorHandlers.Add(this);
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        public bool HandleError(Exception error)
        {
            // Every error is logged here, including FaultException and communication errors.
            WcfLog.LogError(error, "WCF service error: {0}", error.Message);
            // Returning false tells WCF the error was not dealt with, so WCF keeps its default
            // handling of the session and instance context.
            return false;
        }

        /// <summary>
        /// Leaving fault untouched keeps whatever fault WCF or another handler has already built.
        /// </summary>
        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
        }
    }

    /// <summary>
    /// Service behavior that hands the details of a service's exceptions to its callers.
    /// </summary>
    public class WCFErrorHandlingBehavior : IServiceBehavior
    {
        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcherBase dispatcherBase in serviceHostBase.ChannelDispatchers)
            {
                var dispatcher = dispatcherBase as ChannelDispatcher;
                if (dispatcher != null)
                    dispatcher.IncludeExceptionDetailInFaults = true;
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }
}

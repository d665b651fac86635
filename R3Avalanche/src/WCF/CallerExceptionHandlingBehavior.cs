using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Endpoint behavior for the service side: an exception thrown by a service operation is logged and
    /// handed to the caller as a fault carrying its message, instead of the bare internal-error fault.
    /// The client side is left unchanged.
    /// </summary>
    public class CallerExceptionHandlingBehavior : IEndpointBehavior, IErrorHandler
    {
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            var errorHandlers = endpointDispatcher.ChannelDispatcher.ErrorHandlers;
            if (!errorHandlers.Contains(this))
                errorHandlers.Add(this);
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }

        public bool HandleError(Exception error)
        {
            if (!(error is FaultException) && !(error is CommunicationException))
                WcfLog.LogError(error, "WCF: service call failed: {0}", error.Message);
            return false;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            if (error is FaultException) return;
            var messageFault = new FaultException(error.Message).CreateMessageFault();
            fault = Message.CreateMessage(version, messageFault, null);
        }
    }
}

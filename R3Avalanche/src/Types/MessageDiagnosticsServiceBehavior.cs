/*
 * A WCF service behavior that, when the host applies dispatch behaviors, adds a new
 * MessageDiagnosticsInterceptor as a message inspector to each endpoint of each channel
 * dispatcher. Validation and binding parameters are left unchanged.
 */
using System.Collections.ObjectModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace R3.Avalanche.Types
{
    public class MessageDiagnosticsServiceBehavior : IServiceBehavior
    {
        public void Validate(ServiceDescription serviceDescription, System.ServiceModel.ServiceHostBase serviceHostBase)
        { }

        public void AddBindingParameters(ServiceDescription serviceDescription, System.ServiceModel.ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {}

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, System.ServiceModel.ServiceHostBase serviceHostBase)
        {
	        foreach (ChannelDispatcherBase cdb in serviceHostBase.ChannelDispatchers)
	        {
		        // The cast to ChannelDispatcher is needed to reach Endpoints, which the base type
		        // does not expose.
		        foreach (EndpointDispatcher ed in ((ChannelDispatcher) cdb).Endpoints)
		        {
			        ed.DispatchRuntime.MessageInspectors.Add( new MessageDiagnosticsInterceptor() );
		        }
	        }
        }
    }
}

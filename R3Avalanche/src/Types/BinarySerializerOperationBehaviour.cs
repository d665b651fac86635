/*
 * Once attached to an operation, swaps in BinaryMessageFormatter as its formatter on both the
 * service and the client side; Validate and AddBindingParameters do nothing.
 */
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;


namespace R3.Avalanche.Types
{
    public class BinarySerializerOperationBehaviour : IOperationBehavior
    {
        public BinarySerializerOperationBehaviour() { }

        public void Validate(OperationDescription operationDescription)
        {
        }

        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            dispatchOperation.Formatter = new BinaryMessageFormatter(operationDescription, dispatchOperation);
            // These flags make the runtime call the formatter to build reply bodies and parse
            // request bodies, rather than passing raw Message objects through.
            dispatchOperation.SerializeReply = true;
            dispatchOperation.DeserializeRequest = true;
        }

        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation)
        {
            clientOperation.Formatter = new BinaryMessageFormatter(operationDescription, clientOperation);
            // The client-side counterpart: the formatter writes outgoing requests and reads
            // incoming replies.
            clientOperation.SerializeRequest = true;
            clientOperation.DeserializeReply = true;
        }

        public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters)
        {

        }
    }
}

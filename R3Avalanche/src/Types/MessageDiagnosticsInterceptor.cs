using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Writes the action of every WCF message a service receives and replies to the debug log.
    /// The message bodies are left unread.
    /// </summary>
    public class MessageDiagnosticsInterceptor : IDispatchMessageInspector
    {
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            string action = request.Headers.Action;
            DebugUtils.DebugWriteLine(string.Format("WCF request received: {0}", action));
            return action;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            DebugUtils.DebugWriteLine(string.Format("WCF reply sent for: {0}", correlationState));
        }
    }
}

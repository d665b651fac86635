/*
 * Wraps a RemotingTransferProgressHandler delegate in a MarshalByRefObjectPersistent object and
 * forwards each progress report, the transfer key and its byte count, to it. A null handler makes
 * forwarding do nothing.
 */
namespace R3.Avalanche.Types
{
    public class RemotingTransferProgressHandlerProxy : MarshalByRefObjectPersistent
    {
        private RemotingTransferProgressHandler handler;

        public RemotingTransferProgressHandlerProxy(RemotingTransferProgressHandler handler)
        {
            this.handler = handler;
        }

        public void HandleRemotingTransferProgress(ITransferrableObject transferKey, long transferredBytes)
        {
            if (this.handler != null)
                this.handler(transferKey, transferredBytes);
        }
    }
}

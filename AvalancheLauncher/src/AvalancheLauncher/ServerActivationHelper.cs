/*
 * Connects to a server in the background as soon as the helper is created. Status text from the
 * connection routine is forwarded to subscribers. The outcome is recorded in shared fields: a
 * finished flag, the activated cloud consumer and any exception. WaitUntilActivated blocks on the
 * finished flag and rethrows a stored failure, and Dispose releases the consumer and detaches
 * handlers.
 */
#region using directives

using R3.Avalanche;
using R3.Avalanche.Cloud;
using R3.Avalanche.Server;
using R3.Avalanche.Utils;
using R3.Avalanche.Types;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Resources;

#endregion

namespace AvalancheLauncher
{
    public class ServerActivationHelper
    {
        /// <summary>
        /// Written by the background task and read through WaitUntilActivated; it is set in
        /// finally, so it turns true on both success and failure.
        /// </summary>
        private bool isFinished;
        private CloudConsumer activatedConsumer;
        private Exception exceptionThrown;

        public string ServerUri{ get; set; }

        public bool IsFailed{ get { return exceptionThrown != null; } }

        public event Action<string> OnStatusMessageChanged;

        public ServerActivationHelper(string serverUri)
        {
            this.ServerUri = serverUri;

            // Runs on a task so the constructor returns at once; handlers attached after
            // construction only receive messages raised after they attach.
            Task.Factory.StartNew(() => this.startActivation(serverUri));
        }

        private void startActivation(string serverUri)
        {
            this.isFinished = false;

            try
            {
                WCFProxyFactory<ICloudManagementConsumerService> cloudFactory;
                IServerInfoWCF serverProxy = ServerConnectionUtils.GetServerReference(serverUri, this.handleStatusMessageChanged, out cloudFactory, out this.activatedConsumer).Proxy;
            }
            catch(Exception ex)
            {
                // Stored rather than propagated so WaitUntilActivated can rethrow it on the
                // caller's thread; IsFailed also reads it.
                this.exceptionThrown = ex;

                Devel.CriticalWriteException(ex);

                return;
            }
            finally
            {
                this.isFinished = true;
            }        
        }

        private void handleStatusMessageChanged(string statusMessage)
        {
            this.OnStatusMessageChanged?.Invoke(statusMessage);
        }       

        public void Dispose()
        {
            try
            {
                // Detaching handlers first stops further status messages from reaching
                // subscribers.
                this.OnStatusMessageChanged = null;

                if (this.activatedConsumer != null)
                {
                    this.activatedConsumer.Dispose();

                    this.activatedConsumer = null;
                }

            }
            catch(Exception ex)
            {
                Devel.CriticalWriteException(ex);
            }
        }

        public void WaitUntilActivated(TimeSpan timeout)
        {
            // The condition stays true until the background task sets isFinished; a
            // TimeoutException is handed to Utilities.Wait for the timeout case.
            Utilities.Wait(timeout, () => { return !this.isFinished; }, new TimeoutException());     

            if(this.exceptionThrown != null)
            {
                throw this.exceptionThrown;
            }

        }
    }
}

/*
 * Hosts objects inside a separately created application domain and tears that domain down when
 * asked. The creator first calls Initialise, which also records the domain the host lives in.
 * CreateObject then builds each object, hands it a reference back to the host and records it under
 * the sync lock. Dispose returns at once and does the teardown on a pooled thread: it disconnects
 * each recorded object, then the host itself, then unloads the recorded domain through one more
 * asynchronous call.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Utils;
using System.Runtime.Remoting;

namespace R3.Avalanche.Types
{
    public class AppDomainHost : MarshalByRefObject, IDisposable
    {
        private AppDomain currentAppDomain;
        private string executingDirectory;
        private object sync = new object();
        private List<MarshalByRefObject> hostedObjects = new List<MarshalByRefObject>();

        public AppDomainHost()
        {

        }

        public void Initialise(string executingDirectory)
        {
            this.executingDirectory = executingDirectory;
            currentAppDomain = AppDomain.CurrentDomain;
        }

        /// <summary>
        /// Returning null gives this remoted object an infinite lease, so the proxy stays valid
        /// while idle between calls; the object stops being reachable only when dispose disconnects
        /// it.
        /// </summary>
        public override object  InitializeLifetimeService()
        {
            return null;
        }

        public void Dispose()
        {
            Action disposing = new Action(dispose);
            disposing.BeginInvoke(null, null);
        }

        private void dispose()
        {
            List<MarshalByRefObject> toDispose;
            lock (sync)
            {
                // The list is copied and cleared under the lock, so disconnecting runs outside it
                // and objects added meanwhile are not part of this pass.
                toDispose = new List<MarshalByRefObject>(hostedObjects);
                hostedObjects.Clear();
            }

            foreach (MarshalByRefObject entry in toDispose)
            {
                try
                {
                    RemotingServices.Disconnect(entry);
                }
                catch (Exception e)
                {
                    writeException(e);
                }
            }

            // now we wait to unload ourself, so we can return to the requestor before we go.
            try
            {
                RemotingServices.Disconnect(this);
            }
            catch (Exception e)
            {
                writeException(e);
            }

            // this call HAS to be done asynchronously, because otherwise
            // the original caller will never be able to disconnect us, 
            // due to the remoting unloading us before the call has completed.
            Action unloader = new Action(() =>
                {
                    AppDomain.Unload(currentAppDomain); 
                });

            unloader.BeginInvoke(null, null);
        }

        private void writeException(Exception exception)
        {
            DebugUtils.WriteException("Exception has occurred in AppDomain", exception);
        }

        /// <summary>
        /// The object is initialised with this host before it is recorded, so if
        /// AppDomainInitialise throws, nothing is added to the list.
        /// </summary>
        public T CreateObject<T>() where T : MarshalByRefObject, R3.Avalanche.Types.IAppDomainObjectHosted, new()
        {
            T obj = new T();
            obj.AppDomainInitialise(this);

            lock (sync)
            {
                hostedObjects.Add(obj);
                return obj;
            }
        }
    }
}

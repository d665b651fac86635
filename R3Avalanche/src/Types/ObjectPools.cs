/*
 * Hands out objects from a queue that a background daemon keeps filled from a factory, so callers
 * rarely wait for one to be built. Initialise must be called to start the daemon. Until then, and
 * whenever the queue is empty, GetFreeObject calls the factory directly. One lock guards the queue
 * and the daemon reference, and factory calls run outside it.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    public class ObjectPools<T> : IDisposable 
    {
        private Func<T> objectFactory;
        private int maxObjectInPools;
        private DaemonManager daemonManager;
        private object sync = new object();
        private Queue<T> objectPools = new Queue<T>();

        /// <summary>
        /// A maxObjectInPools of zero or below keeps the queue always empty, so every GetFreeObject
        /// call builds a new object.
        /// </summary>
        public ObjectPools(Func<T> objectFactory, int maxObjectInPools)
        {
            if (objectFactory == null)
            {
                throw new ArgumentException("ObjectFactory can't be empty.");
            }

            this.objectFactory = objectFactory;
            this.maxObjectInPools = maxObjectInPools;
        }

        public void Initialise()
        {
            lock (sync)
            {
                // The null check under the lock makes repeated calls start only one daemon.
                if (daemonManager == null)
                {
                    daemonManager = new DaemonManager("ObjectPools daemon manager");
                    daemonManager.AddTask("refreshObjectInPools", refreshObjectInPools,  TimeSpan.FromMilliseconds(500));
                    daemonManager.Start();
                }
            }
        }

        /// <summary>
        /// Runs on the daemon and fills the queue up to maxObjectInPools. The factory is called
        /// outside the lock, so GetFreeObject is not held up while an object is built. A failed
        /// build ends this run; the daemon tries again on its next run.
        /// </summary>
        private void refreshObjectInPools()
        {
            for(;;)
            {
                lock (sync)
                {
                    // Example: with a limit of 3 and one object queued, the factory runs twice
                    // before this check ends the loop.
                    if (objectPools.Count >= maxObjectInPools)
                    {
                        break;
                    }
                }

                try
                {
                    T obj = objectFactory();
                    lock (sync)
                    {
                        objectPools.Enqueue(obj);
                    }
                }
                catch (Exception)
                {
                    break;
                }
            }
        }

        public T GetFreeObject()
        {
            lock (sync)
            {
                if (objectPools.Count > 0)
                {
                    return objectPools.Dequeue();
                }
            }

            return objectFactory();
        }

        public void Dispose()
        {
            List<T> objList;
            lock (sync)
            {
                if (daemonManager != null)
                {
                    daemonManager.Stop();
                    daemonManager.Dispose();
                    daemonManager = null;
                }

                // The queue is drained under the lock and its objects are disposed after the lock
                // is released. Objects already handed out are not tracked and are left to the
                // caller.
                objList = new List<T>(objectPools);
                objectPools.Clear();
            }

            objList.Foreach(disposeObject);
        }

        /// <summary>
        /// Non-disposable objects are skipped, and exceptions from Dispose are swallowed so one
        /// failure does not stop the rest.
        /// </summary>
        private static void disposeObject(T obj)
        {
            try
            {
                var disposable = obj as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            catch(Exception)
            {
            }
        }
    }
}

/*
 * Holds named objects created ahead of time and disposes the disposable ones together when the
 * holder is disposed.
 */
using System;
using System.Collections.Generic;

namespace R3.Avalanche.Cloud
{
    public class DomainPreinitialiseObject : IDisposable
    {
        public Dictionary<string, object> PreinitialisedObjects { get; set; }

        public DomainPreinitialiseObject()
        {
            PreinitialisedObjects = new Dictionary<string, object>();
        }

        public void Dispose()
        {
            // Each disposable value is disposed on its own and its exceptions are swallowed, so
            // one failure does not stop the rest. Values that are not IDisposable are skipped, and
            // the dictionary is not cleared afterwards.
            foreach (KeyValuePair<string, object> iterator in PreinitialisedObjects)
            {
                try
                {
                    IDisposable iteratorObj = iterator.Value as IDisposable;
                    if (null != iteratorObj)
                    {
                        iteratorObj.Dispose();
                        iteratorObj = null;
                    }
                    
                }
                catch (Exception)
                {
                }
            }
        }
    }
}

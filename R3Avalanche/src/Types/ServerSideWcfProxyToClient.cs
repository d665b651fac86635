/*
 * Gives service code a wrapped handle to the calling client's callback channel. GetCallback reads
 * the channel from the current operation context and hooks the optional handler to the channel's
 * Faulted event. It then wraps the channel in a dynamic proxy that also exposes IClientChannel.
 * Every call through that proxy passes through handleInvocation, which logs the call and turns
 * communication failures into NetworkDownException.
 */
using System;
using System.ServiceModel;
using R3.Avalanche.Utils;
using Castle.DynamicProxy;

namespace R3.Avalanche.Types
{
	public static class ServerSideWcfProxyToClient
	{
		public static T GetCallback<T>(Action disconnectionHandler = null) where T : class
		{
		    // Outside a WCF operation there is no caller to reach, so the result is null rather
		    // than an exception.
		    if (OperationContext.Current == null)
		    {
		        return null;
		    }

		    T callbackObject;
            using (new SpeedProfiler(string.Format("Getting callback to {0} ", typeof(T).Name)))
		    {
		        callbackObject = OperationContext.Current.GetCallbackChannel<T>();
		        var comm = callbackObject as ICommunicationObject;
		        if (comm != null)
		        {
		            // Each call to GetCallback adds a separate subscription, and the handler runs
		            // only when the channel faults.
		            comm.Faulted += (sender, args) =>
		            {
		                if (disconnectionHandler != null)
		                {
		                    disconnectionHandler();
		                }
		            };
		        }
		    }

			if (callbackObject == null)
			{
				Devel.DebuggerBreak();
				throw new NotSupportedException("This is a programming error indicating object is trying to get WCF-specific feature only when WCF is not being used at all.");
			}

			return DynamicProxyFactory.WrapObject(callbackObject, handleInvocation, typeof(IClientChannel));
		}
        
		private static void handleInvocation(IInvocation invocation)
		{
			try
			{
                Devel.LogInfo("[{0}] {1} {2}", typeof(ServerSideWcfProxyToClient).Name, invocation.TargetType.Name,
                    invocation.Method.Name);
				invocation.Proceed();
			}
			catch (CommunicationException e)
			{
				// Failures during Abort are swallowed, so tearing down a broken channel does not
				// raise errors.
				if (invocation.Method.Name != "Abort")
				{
                    Devel.LogInfo("Failed to call {0} {1} due to communication error - {2}",
                        invocation.TargetType.Name, invocation.Method.Name, e.Message);
					throw new NetworkDownException();
				}
			}
			catch (Exception)
			{
				Devel.DebuggerBreak();
				// Other exceptions are rethrown with their original stack, except during Abort.
				if (invocation.Method.Name != "Abort")
				{
					throw;
				}
			}
		}
	}
}

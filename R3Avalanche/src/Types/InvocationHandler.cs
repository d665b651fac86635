/*
 * Callback that receives a Castle DynamicProxy invocation of an intercepted call.
 */
using System.ServiceModel;
using log4net;
using Castle.DynamicProxy;
using Castle.Core;

namespace R3.Avalanche.Types
{
	public delegate void InvocationHandler(IInvocation invocation);
}

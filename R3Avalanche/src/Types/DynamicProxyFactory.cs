/*
 * Builds Castle DynamicProxy proxies whose calls go either to a caller-supplied InvocationHandler
 * delegate or to an object that can be swapped. GenericProxyInterceptor adapts the delegate to
 * Castle's IInterceptor. DynamicProxyFactory passes it to one shared ProxyGenerator and holds the
 * sync lock around generation in CreateWrapperProxy and WrapObject. CreateWrapperProxy pairs a
 * proxy with a WrapperProxy, whose Intercept forwards each call to whatever Value holds at that
 * moment, so Value can change after the proxy is handed out.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime;
using System.Runtime.ExceptionServices;
using R3.Avalanche.Utils;
using System.ServiceModel;
using Castle.DynamicProxy;
using Castle.DynamicProxy.Generators;
using Castle.Core.Internal;

namespace R3.Avalanche.Types
{
	public class GenericProxyInterceptor : IInterceptor
	{
		private readonly InvocationHandler _invokeHandler;

		public GenericProxyInterceptor(InvocationHandler invokeHandler)
		{
			_invokeHandler = invokeHandler;
		}

		public void Intercept(IInvocation invocation)
		{
			// With no handler the call is dropped: nothing runs and Proceed is not called, so no
			// target is reached.
			if(_invokeHandler != null)
			{
				_invokeHandler(invocation);
            }
		}
	}

	public static class DynamicProxyFactory
	{
		/// <summary>
		/// Static initializers run in textual order, so this registration happens before generator
		/// below is built. It stops Castle from copying ServiceContractAttribute from the proxied
		/// type onto generated proxy types. init returns null only so there is something to assign.
		/// </summary>
		static object initVar = init();
		
		static Object init()
		{
			/*
			 * Reference: http://stackoverflow.com/questions/5328455/what-are-attributestoavoidreplicating-for-in-castle-windsor
			 */
			AttributesToAvoidReplicating.Add<ServiceContractAttribute>();

			return null;
		}
		static object sync = new Object();

		static ProxyGenerator generator = new ProxyGenerator();

		/// <summary>
		/// Castle.Core 4 takes an attribute as its constructor and property values: the parameterless
		/// constructor and every settable property that differs from a new instance.
		/// </summary>
		private static CustomAttributeInfo toAttributeInfo(Attribute attribute)
		{
			var type = attribute.GetType();
			// The attribute type needs a public parameterless constructor; the fresh instance
			// supplies the default value of each property.
			var fresh = Activator.CreateInstance(type);
			// Keeps only readable, writable, non-indexed properties whose value differs from the
			// default; static Equals also handles nulls. For example, Name="X" against a default
			// null is kept, while an unchanged Name is left out.
			var properties = type.GetProperties().Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0
				&& !Equals(p.GetValue(attribute), p.GetValue(fresh))).ToArray();
			return new CustomAttributeInfo(type.GetConstructor(Type.EmptyTypes), new object[0], properties, properties.Select(p => p.GetValue(attribute)).ToArray());
		}

		public static WrapperProxy<T> CreateWrapperProxy<T>(Attribute[] additionalAttributes = null,
			Type[] additionalInterfaces = null) where T : class
		{
			additionalAttributes = additionalAttributes ?? new Attribute[0];
			additionalInterfaces = additionalInterfaces ?? new Type[0];

			var options = new ProxyGenerationOptions();

			additionalAttributes.Foreach(attribute => options.AdditionalAttributes.Add(toAttributeInfo(attribute)));

			var wrapperProxy = new WrapperProxy<T>();
			var interceptor = new GenericProxyInterceptor(wrapperProxy.Intercept);

			lock(sync)
			{
				var type = typeof(T);

				// For an interface, a targetless proxy of T serves as a placeholder target, so the
				// outer proxy's invocations implement IChangeProxyTarget and
				// WrapperProxy.Intercept can retarget each call to Value.
				if(type.IsInterface)
				{
					var targetInterface = generator.CreateInterfaceProxyWithoutTarget<T>();

					wrapperProxy.Proxy = (T)(object)generator.CreateInterfaceProxyWithTargetInterface(type, additionalInterfaces,
						targetInterface, options, interceptor);
				}
				else
				{
					// A class proxy's invocations cannot change their target, so
					// WrapperProxy.Intercept calls the method on Value by reflection instead.
					wrapperProxy.Proxy = (T)(object)generator.CreateClassProxy(type, additionalInterfaces, options, interceptor);
				}
			}

			return wrapperProxy;
		}

		public static T WrapObject<T>(T target, InvocationHandler invokeHandler, params Type[] additionalInterfaces)
		{
			return WrapObject<T>(target, new GenericProxyInterceptor(invokeHandler), additionalInterfaces);
		}

		public static T WrapObject<T>(T target, IInterceptor interceptor, params Type[] additionalInterfaces)
		{
			lock(sync)
			{
				Type targetType = target.GetType();
				Type type = typeof(T);
                // The branch is chosen by the target's runtime type first, then by T: an interface
                // T gives an interface proxy over target, and any other case gives a class proxy
                // of the target's runtime type that forwards to target.
                if (targetType.IsInterface)	//workaround on compatibility issue between new castle.dynamicproxy version 3.3.3 and NHibernate
                {
                    return (T)(object)generator.CreateInterfaceProxyWithTargetInterface(
                        targetType, additionalInterfaces, target, interceptor);
                }
                else if (type.IsInterface)
                {
                    return (T)(object)generator.CreateInterfaceProxyWithTarget(
                        type, additionalInterfaces, target, interceptor);
                }
                else
                {
                    return (T)(object)generator.CreateClassProxyWithTarget(
                        targetType, additionalInterfaces, target, interceptor);
                }
			}
		}

		/// <summary>
		/// The proxy has no target, so the handler alone produces every result; for a class, Castle
		/// intercepts only virtual members.
		/// </summary>
		public static T CreateInstance<T>(InvocationHandler handleInvocation, params Type[] additionalInterfaces)
		{
			var interceptor = new GenericProxyInterceptor(handleInvocation);

			Type type = typeof(T);

			if(type.IsInterface)
			{
				return (T)(object)generator.CreateInterfaceProxyWithoutTarget(type, additionalInterfaces, interceptor);
			}
			
			return (T)(object)generator.CreateClassProxy(type, additionalInterfaces, interceptor);
		}
	}

	public class WrapperProxy<T> where T : class
	{
		/// <summary>
		/// Read on every intercepted call, so setting it redirects later calls without rebuilding
		/// the proxy.
		/// </summary>
		public T Value { get; set; }

		public T Proxy { get; internal set; }

		public void Intercept(IInvocation invocation)
		{
			var changeProxy = invocation as IChangeProxyTarget;
			if(changeProxy != null)
			{
				// With no Value the call is dropped and the return value is left unset.
				if(Value != null)
				{
					changeProxy.ChangeInvocationTarget(Value);
					invocation.Proceed();
				}
			}
			else if(Value != null)
			{
				// Class proxy invocations cannot change their target, so the call is made on Value.
				try
				{
					invocation.ReturnValue = invocation.GetConcreteMethod().Invoke(Value, invocation.Arguments);
				}
				catch(TargetInvocationException e)
				{
					// Unwraps the reflection wrapper and rethrows the target's own exception with
					// its original stack trace.
					ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				}
			}
			else
			{
				Devel.DebuggerBreak();
			}
		}
	}
}

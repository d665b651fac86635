using System;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// A remotable object whose remoting lease never expires: it lives as long as its AppDomain.
	/// </summary>
	public class MarshalByRefObjectPersistent : MarshalByRefObject
	{
		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}

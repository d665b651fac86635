/*
 * Signals a base-class method that subclasses are expected to override, as a
 * NotImplementedException carrying a fixed message.
 */
using System;

namespace R3.Avalanche.Types
{
	public class AbstractMethodException : NotImplementedException
	{
		public AbstractMethodException() : base("need to override this method, which really should be abstract but can't coz the Windows Forms Designer requires superclasses of gui controls to be instantiable")
		{
		}
	}
}

using System;
using System.Collections.Generic;

namespace R3.Avalanche.Utils
{
	/// <summary>
	/// Gives each old key one newly generated Guid, kept for the lifetime of this instance.
	/// </summary>
	public class GuidSubstitutor<T>
	{
		private readonly Dictionary<T, Guid> substitutions = new Dictionary<T, Guid>();

		public virtual Guid GetSubstitution(T oldId)
		{
			Guid result;
			if (!substitutions.TryGetValue(oldId, out result))
			{
				result = Guid.NewGuid();
				substitutions[oldId] = result;
			}
			return result;
		}
	}
}

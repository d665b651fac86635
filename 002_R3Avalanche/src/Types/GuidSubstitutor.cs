using System;
using System.Collections.Generic;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Gives each old Guid one newly generated Guid, kept for the lifetime of this instance, so
	/// that every reference to one element follows it to its new id. Guid.Empty stays empty.
	/// </summary>
	public class GuidSubstitutor : GuidSubstitutor<Guid>
	{
		public override Guid GetSubstitution(Guid oldId)
		{
			return oldId == Guid.Empty ? Guid.Empty : base.GetSubstitution(oldId);
		}
	}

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

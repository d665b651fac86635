using System;
using System.Collections.Generic;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Gives each old Guid one newly generated Guid, kept for the lifetime of this instance, so
	/// that every reference to one element follows it to its new id. Guid.Empty stays empty.
	/// </summary>
	public class GuidSubstitutor : R3.Avalanche.Utils.GuidSubstitutor<Guid>
	{
		public override Guid GetSubstitution(Guid oldId)
		{
			return oldId == Guid.Empty ? Guid.Empty : base.GetSubstitution(oldId);
		}
	}
}

/*
 * Serializable kind of change: added, removed, modified or cleared.
 */
using System;

namespace R3.Avalanche.Types
{
	[Serializable]
	public enum ModificationType
	{
		Added,
		Removed,
		Modified,
		Cleared
	}
}

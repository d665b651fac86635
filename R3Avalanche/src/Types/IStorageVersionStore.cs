/*
 * Reads and records an integer storage version with its upgrade timestamp, and offers a
 * compatibility check.
 */
using System;

namespace R3.Avalanche.Types
{
	public interface IStorageVersionStore : IAvailabilityTestable
	{
		int GetCurrentStorageVersion();
		void UpdateStorageVersion(int newVersionNumber, DateTime upgradeTimestamp);

		void EnsureCompatibility();
	}
}

/*
 * Leases one shared database row so that at most one owner at a time holds the right to run atomic
 * actions. When built with manageAtomicAction true, a daemon task repeatedly calls
 * refreshLicenseStatus to claim or renew the row and sets IsLicensed from the outcome. Initialise
 * must supply the storage, because both lease methods open sessions from it, and it also starts
 * the daemon. Dispose releases a held lease before stopping the daemon, while
 * ForceResetLicenseHolder clears the row regardless of holder.
 */
using R3.Avalanche.Types;
using NHibernate;
using System;

namespace R3.Avalanche.Cloud
{
	public class AtomicActionLicensor
		:
		IDisposable
	{
		private ICloudStorage cloudStorage;
		private DaemonManager daemonManager;
		public bool ManageAtomicAction { get; private set; }
		private CloudManagement owner;

		public AtomicActionLicensor(CloudManagement owner, bool manageAtomicAction)
		{
			this.owner = owner;
			daemonManager = new DaemonManager(typeof(DaemonManager).Name);

			this.ManageAtomicAction = manageAtomicAction;
			// Without management no task is scheduled, so isLicensed keeps its default of false.
			if (manageAtomicAction)
				daemonManager.AddTask("refreshLicenseStatus", this.refreshLicenseStatus, CloudConstants.CLOUD_ATOMIC_LICENSOR_CHECK_INTERVAL);
		}

		/// <summary>
		/// Clears whoever holds the lease and creates the row if it is missing; the minimum
		/// timestamp makes any later refresh treat the lease as expired.
		/// </summary>
		public static void ForceResetLicenseHolder(ISession session)
		{
			using (var tx = session.BeginTransaction())
			{
				var target = session.Get<AtomicActionLicensorData>(AtomicActionLicensorData.SINGLETON_ID);

				if (target == null)
				{
					target = new AtomicActionLicensorData();
					session.Save(target);
				}

				target.HolderId = Guid.Empty;
				// SqlDateTime.MinValue is used because it lies inside the SQL datetime range.
				target.HolderTimestamp = System.Data.SqlTypes.SqlDateTime.MinValue.Value;

				session.Update(target);
				tx.Commit();
			}
		}

		/// <summary>
		/// Gives up the lease only if this owner still holds it and the lease has not already
		/// expired.
		/// </summary>
		private void releaseLicenseHolder()
		{
			if (!this.IsLicensed)
				return;

			try
			{
				using (var session = cloudStorage.SessionFactory.OpenSession())
				{
					using (var tx = session.BeginTransaction())
					{
						var target = session.Get<AtomicActionLicensorData>(AtomicActionLicensorData.SINGLETON_ID);

						if (target == null)
						{
							target = new AtomicActionLicensorData();
							session.Save(target);
						}

						// Another owner's lease is left untouched. On this early return and the
						// next one the transaction is not committed and isLicensed is left as it
						// was.
						if (target.HolderId != owner.UniqueId)
							return;

						var interval = DateTime.UtcNow - target.HolderTimestamp;
						if (interval >= CloudConstants.CLOUD_ATOMIC_LICENSOR_VALID_INTERVAL) // Already reset.
							return;

						target.HolderId = Guid.Empty;
						target.HolderTimestamp = System.Data.SqlTypes.SqlDateTime.MinValue.Value;

						session.Update(target);
						tx.Commit();
					}

					isLicensed = false;
				}
			}
			// Exceptions should be fairly harmless, just ignore...
			catch (Exception) { }
		}

		/// <summary>
		/// Claims the row when it is free, expired or already ours, stamping the current UTC time
		/// so each run renews our lease.
		/// </summary>
		private void refreshLicenseStatus()
		{
			try
			{
				using (var session = cloudStorage.SessionFactory.OpenSession())
				{
					using (var tx = session.BeginTransaction())
					{
						var target = session.Get<AtomicActionLicensorData>(AtomicActionLicensorData.SINGLETON_ID);

						if (target == null)
						{
							target = new AtomicActionLicensorData();
							session.Save(target);
						}

						// Check if other is holding
						if (target.HolderId != Guid.Empty &&
							target.HolderId != owner.UniqueId &&
							DateTime.UtcNow - target.HolderTimestamp < CloudConstants.CLOUD_ATOMIC_LICENSOR_VALID_INTERVAL)
						{
							// Returning without Commit means the transaction is disposed
							// uncommitted, so nothing is written, including a newly created row.
							isLicensed = false;
							return;
						}

						// Now, make sure lease time held on connection 'session'.
						target.HolderId = owner.UniqueId;
						target.HolderTimestamp = DateTime.UtcNow;

						session.Update(target);
						tx.Commit();
					}

					isLicensed = true;
				}
			}
			// Exceptions should be fairly harmless, just ignore...
			catch (Exception)
			{
				// Any failure counts as not licensed, including a null cloudStorage when
				// Initialise has not yet been called.
				isLicensed = false; 
			}
		}

		/// <summary>
		/// Call this before relying on the lease, since the daemon tasks read cloudStorage.
		/// </summary>
		public void Initialise(ICloudStorage cloudStorage)
		{
			this.cloudStorage = cloudStorage;

			daemonManager.Start();
		}

		public void Dispose()
		{
			// Release happens before the daemon stops, while cloudStorage is still usable.
			if (this.IsLicensed)
				this.releaseLicenseHolder();

			if (daemonManager != null)
			{
				daemonManager.Stop();
				daemonManager.Dispose();
				daemonManager = null;
			}
		}

		private bool isLicensed;
		public bool IsLicensed
		{
			get { return isLicensed; }
		}
	}
}

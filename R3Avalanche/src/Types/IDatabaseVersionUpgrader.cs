/*
 * Contract for one upgrade step between two storage versions, run inside a session; it returns
 * success and passes back an error message and a vacuum request through ref parameters.
 */
using System;
using NHibernate;
using R3.Avalanche.Types;
using R3.Avalanche.Database.NH;
using R3.Avalanche.SimTypes;

namespace R3.Avalanche.Types
{
    public interface IDatabaseVersionUpgrader
    {
        Int32 VersionFrom { get; }
        Int32 VersionTo { get; }
        String TargetVersionNickname { get; }

        bool PerformUpgrade(ISession session, ref bool vacuumAfterUpgrade, ref string error_message, Action<float> displayProgress, R3.Avalanche.Database.NH.IDBProfile targetDBProfile, ICapabilityProvider capabilityProvider, string serverOwnerName);
        
    }
}

/*
 * Four serializable read-only wrappers, one each for sim variable, robot, role and location
 * summaries. Each constructor hands its list to ReadOnlyCollection, which wraps the list without
 * copying it. Callers therefore cannot add or remove items, but later changes to the underlying
 * list show through.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace R3.Avalanche.Types
{
    // Read-only views of the feature lists of a scenario.

    [Serializable]
    public class ReadOnlySimVarCollection : ReadOnlyCollection<SimVarSummary>
    {
        public ReadOnlySimVarCollection(IList<SimVarSummary> list) : base(list)
        {
        }
    }

    [Serializable]
    public class ReadOnlyRobotCollection : ReadOnlyCollection<RobotSummary>
    {
        public ReadOnlyRobotCollection(IList<RobotSummary> list) : base(list)
        {
        }
    }

    [Serializable]
    public class ReadOnlyRoleCollection : ReadOnlyCollection<RoleSummary>
    {
        public ReadOnlyRoleCollection(IList<RoleSummary> list) : base(list)
        {
        }
    }

    [Serializable]
    public class ReadOnlyLocationCollection : ReadOnlyCollection<LocationSummary>
    {
        public ReadOnlyLocationCollection(IList<LocationSummary> list) : base(list)
        {
        }
    }
}

/*
 * Maps a generator Guid to its ITimelineItemAutoGenerator; item editors receive this lookup
 * through AutoGeneratorLookup.
 */
using System;

namespace R3.Avalanche.Types
{
    public interface ITimelineItemAutoGeneratorLookup
    {
        ITimelineItemAutoGenerator GetGeneratorById(Guid generatorId);
    }
}

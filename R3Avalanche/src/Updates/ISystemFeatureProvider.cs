/*
 * Source of the set of installed system features.
 */
using R3.Avalanche.Types;

namespace R3.Avalanche.Updates
{
    public interface ISystemFeatureProvider
    {
        Set<SystemFeature> InstalledFeatures { get; }
    }
}

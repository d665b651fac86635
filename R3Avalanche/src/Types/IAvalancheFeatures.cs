/*
 * Reports licensed seat counts and whether a given feature is licensed.
 */
namespace R3.Avalanche.Types
{
    public interface IAvalancheFeatures
    {
        int ClientSeats { get; }

        int GroupParticipantSeats { get; }

        bool IsFeatureLicensed(AvalancheFeature feature);
    }
}

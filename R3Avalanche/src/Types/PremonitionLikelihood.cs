/*
 * Byte-sized chance that an event happens, plus its outcome once known or cancelled.
 */
namespace R3.Avalanche.Types
{
    public enum PremonitionLikelihood: byte
    {
        NotGonnaHappen,
        PartiallyGonnaHappen,
        FullyGonnaHappen,
        AlreadyHappened,
        DidntHappen,
        CanceledManually
    }
}

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A component that can open a gift and reveal its contents
    /// </summary>
    public interface IGiftPlayer
    {
        /// <summary>
        /// Reveals what the gift contains.
        /// </summary>
        void OpenGift(Types.IGiftData gift);
    }
}

namespace R3.Avalanche.Types
{
    /// <summary>
    /// An item that can be stored in the library; its category and description are kept beside it.
    /// </summary>
    public interface ILibraryStorableItem : ICategorizableItem
    {
    }
}

namespace R3.Avalanche.Types
{
    /// <summary>
    /// An item that the editors of the program can change, add, delete and select.
    /// </summary>
    public interface IGuiEditableItem : IGuiViewableItem
    {
    }
}

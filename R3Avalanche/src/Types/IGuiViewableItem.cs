/*
 * Declares one method that returns the key object identifying an item when it is displayed.
 */
namespace R3.Avalanche.Types
{
    public interface IGuiViewableItem
    {
        object GetKeyForDisplay();
    }
}

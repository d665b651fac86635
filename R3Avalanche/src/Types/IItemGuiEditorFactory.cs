/*
 * Declares a factory that makes an IItemGuiEditor for a given IGuiEditableItem.
 */
namespace R3.Avalanche.Types
{
    public interface IItemGuiEditorFactory
    {
        IItemGuiEditor CreateEditorForItem(IGuiEditableItem item);
    }
}

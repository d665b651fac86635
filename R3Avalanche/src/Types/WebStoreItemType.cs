/*
 * Kinds of web store item: scenario or image.
 */
namespace R3.Avalanche.Types
{
    public enum WebStoreItemType
    {
        Scenario, Image
    }
}

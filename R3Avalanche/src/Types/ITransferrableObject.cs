/*
 * Describes an item that can be transferred by its id, description and size.
 */
namespace R3.Avalanche.Types
{
    public interface ITransferrableObject
    {
        string TransferId { get; }
        string TransferDescription { get; }
        long TransferSize { get; }
    }
}

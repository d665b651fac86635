/*
 * Declares a radio channel's read-only identifier, name and description.
 */
namespace R3.Avalanche.Types
{
    public interface IRadioChannelInfo
    {
        string Identifier { get; }
        string Name { get; }
        string Description { get; }    
    }
}

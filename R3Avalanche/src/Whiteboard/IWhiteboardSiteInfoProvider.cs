using R3.Avalanche.Types;

namespace R3.Avalanche.Whiteboard
{
    /// <summary>
    /// Gives the order in which the whiteboard sites are listed.
    /// </summary>
    public interface IWhiteboardSiteInfoProvider
    {
        WhiteboardOwnerCollection SortSites(WhiteboardOwnerCollection sites);
    }
}

using System;
using System.Collections.Generic;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Supplies the images that can be placed on a whiteboard.
    /// </summary>
    public interface IWhiteboardImageProvider
    {
        event EventHandler OnAvailableWhiteboardImagesChanged;
        IEnumerable<string> GetAvailableWhiteboardImageIds();
        IEnumerable<WhiteboardImageDisplayDetails> GetAvailableWhiteboardImageDisplayDetails();
        Uri GetWhiteboardImageUri(string imageId);
        WhiteboardImageDisplayDetails GetWhiteboardImageDisplayDetails(string imageId);
    }
}

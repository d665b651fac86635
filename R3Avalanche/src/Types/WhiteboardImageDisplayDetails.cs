/*
 * Builds the display-side description of a whiteboard image from its stored summary: size factor,
 * display name and id, plus the local file's URI and pixel size.
 */
using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using R3.Avalanche.Utils;
using R3.Avalanche.Whiteboard;

namespace R3.Avalanche.Types
{
    public class WhiteboardImageDisplayDetails : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public double SizeFactor { get; set; }
        public string DisplayName { get; set; }
        public Uri ImageUri { get; set; }
        public string ImageId { get; set; }
        public int FullHeight { get; set; }
        public int FullWidth { get; set; }

        public WhiteboardImageDisplayDetails(double sizeFactor, string displayName, string imageId)
        {
            SizeFactor = sizeFactor;
            DisplayName = displayName;
            ImageId = imageId;
        }

        /// <summary>
        /// Asks the provider for the image URI and reads the pixel dimensions only when that URI
        /// points to an existing local file. Otherwise ImageUri ends up null and both dimensions
        /// stay 0, so a null ImageUri marks an image whose file could not be found.
        /// </summary>
        public static WhiteboardImageDisplayDetails ExtractDisplayDetails(WhiteboardImageSummary summary, IWhiteboardImageProvider provider)
        {
            Uri uri = provider.GetWhiteboardImageUri(summary.Id);
            int width = 0;
            int height = 0;
            if (uri != null && FileUtils.FileExists(uri.LocalPath))
            {
                var bitmap = BitmapFrame.Create(uri, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                width = bitmap.PixelWidth;
                height = bitmap.PixelHeight;
            }
            else
            {
                uri = null; // file doesn't exist,
            }
            return new WhiteboardImageDisplayDetails(summary.SizeFactor, summary.DisplayName, summary.Id) { ImageUri=uri, FullWidth=width, FullHeight=height };
        }
    }
}

using System;
using System.Collections.Generic;
using System.Drawing;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Lazily builds and caches one scaled thumbnail image per slide, keyed by the slide object,
    /// from the slide's image bytes. Changing the size, or calling Dispose, disposes every cached
    /// image, and later requests regenerate them. Callers must not keep a returned image across
    /// either event, because the cache owns it.
    /// </summary>
    public class SlideThumbnailCache : IDisposable
    {
        /// <summary>
        /// The constructor argument overrides the field initializer's default size.
        /// </summary>
        public SlideThumbnailCache(Size thumbnailSize)
        {
            this.thumbnailSize = thumbnailSize;

            thumbnailsPerSlide = new Dictionary<Slide, Image>();
        }

        public Size ThumbnailSize
        {
            get { return thumbnailSize; }
            // Setting a new size, even an equal one, drops and disposes every cached thumbnail so
            // they are rebuilt at that size.
            set
            {
                thumbnailSize = value;
                clearCache();
            }
        }

        private void clearCache()
        {
            if (thumbnailsPerSlide.Count > 0)
            {
                foreach (var image in thumbnailsPerSlide.Values)
                {
                    image.Dispose();
                }
                thumbnailsPerSlide.Clear();
            }
        }

        /// <summary>
        /// The first request for a slide decodes and scales its image; later requests return the
        /// same Image instance.
        /// </summary>
        public Image GetThumbnailForSlide(Slide slide)
        {
            if (!thumbnailsPerSlide.ContainsKey(slide))
            {
                generateSlideThumbnailFor(slide);
            }

            return thumbnailsPerSlide[slide];
        }

        private void generateSlideThumbnailFor(Slide slide)
        {
            // The decoded full-size image is disposed inside scaleBitmap once the thumbnail is
            // drawn.
            var img = System.Drawing.Image.FromStream(new System.IO.MemoryStream(slide.ImageFile));
            System.Drawing.Bitmap thumb = scaleBitmap(img, thumbnailSize.Width, thumbnailSize.Height);

            thumbnailsPerSlide[slide] = thumb;
        }

        /// <summary>
        /// Stretches to exactly the given size without keeping the aspect ratio, with each side at
        /// least 1 pixel; it takes ownership of and disposes the source image.
        /// </summary>
        private static Bitmap scaleBitmap(Image Bitmap, int newWidth, int newHeight)
        {
            int destWidth = (int)Math.Max((float)newWidth, 1.0f);   
            int destHeight = (int)Math.Max((float)newHeight, 1.0f); 

            // We create an empty bitmap with the next procedures we will create an
            // exact copy of our image, next to the previous mentioned method.
            Bitmap newBitmap = new Bitmap(destWidth, destHeight);

            using(System.Drawing.Graphics graph = System.Drawing.Graphics.FromImage(newBitmap))
            {
                // Retrieving the best quality possible
                graph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graph.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                graph.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bicubic;

                graph.DrawImage(Bitmap, 
                                new System.Drawing.Rectangle(0, 0, destWidth, destHeight), 
                                new System.Drawing.Rectangle(0, 0, Bitmap.Width, Bitmap.Height), 
                                System.Drawing.GraphicsUnit.Pixel);
            }

            // Try to make sure the images aren't transposed for scaled thumbnails
            foreach(var propertyItem in Bitmap.PropertyItems)
            {
                // Copies metadata items such as EXIF orientation onto the thumbnail so viewers
                // that honour them rotate it the same way.
                newBitmap.SetPropertyItem(propertyItem);
            }

            Bitmap.Dispose();

            // Return new image which was copied to another.
            return newBitmap;
        }


        #region Implementation of IDisposable

        /// <summary>
        /// Swaps in an empty dictionary before disposing the old images, so the cache can still be
        /// used afterwards and simply rebuilds on demand.
        /// </summary>
        public void Dispose()
        {
            var oldCache = thumbnailsPerSlide;
            thumbnailsPerSlide = new Dictionary<Slide, Image>();
            foreach (var image in oldCache.Values)
            {
                image.Dispose();
            }
            oldCache.Clear();
        }

        #endregion

        #region private members
        private Size thumbnailSize = new Size(96, 72);

        /// <summary>
        /// The key is the Slide instance under its own equality, so a cloned slide gets its own
        /// thumbnail.
        /// </summary>
        private Dictionary<Slide, System.Drawing.Image> thumbnailsPerSlide;
        #endregion
    }
}

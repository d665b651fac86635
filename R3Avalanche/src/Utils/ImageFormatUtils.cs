/*
 * Re-encodes image files as JPEG temporary files at quality 75, using the GDI+ JPEG encoder found
 * once in the static constructor. ConvertImageFileToJPG resizes to the exact dimensions. It
 * returns the source path unchanged when the file is already a JPEG of that size. The
 * _MaintainAspect variant shrinks by a single factor and always writes a new file, also
 * re-encoding JPEGs that the WPF decoder rejects.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using R3.Avalanche.Types;

namespace R3.Avalanche.Utils {
    public class ImageFormatUtils {
        /// <summary>
        /// Chosen by MIME type; it stays null if no installed encoder reports image/jpeg.
        /// </summary>
        static readonly ImageCodecInfo jpegEncoder;
        private static readonly EncoderParameters jpegEncoderParams;

        static ImageFormatUtils() {
            ImageCodecInfo[] info = ImageCodecInfo.GetImageEncoders();
            for (int i = 0; i < info.Length; i++) {

                if (info[i].MimeType == "image/jpeg") {
                    jpegEncoder = info[i];
                    break;
                }
            }

            jpegEncoderParams = new EncoderParameters();
            // Quality 75 is used for every save in this class.
            jpegEncoderParams.Param = new EncoderParameter[] { new EncoderParameter(Encoder.Quality, 75L) };
        }

        /// <summary>
        /// Converts an image into JPG format at 1024x768.
        /// </summary>
        public static string ConvertImageFileToPreferredSizeJPG(string sourceFile) {
            FileType originalImageType = FileTypeUtils.GetFileTypeFromFilename(sourceFile);

            // The result is exactly 1024x768, so the aspect ratio is not kept.
            return ConvertImageFileToJPG(sourceFile, 1024, 768);
        }

        /// <summary>
        /// The factor is the larger of the width and height ratios. For a 2000x1000 file into
        /// 1024x768 that is max(0.512, 0.768) = 0.768, giving 1536x768. Images are only shrunk,
        /// never enlarged, and every successful call returns a new temp file.
        /// </summary>
        public static string ConvertImageFileToJPG_MaintainAspect(string sourceFile, int targetWidth, int targetHeight) {
            FileType originalImageType = FileTypeUtils.GetFileTypeFromFilename(sourceFile);

            Image image;

            // Load failures become ArgumentException, with the original exception as the inner
            // exception.
            try {
                image = Image.FromFile(sourceFile);
            } catch (Exception e) {
                throw new ArgumentException("Invalid image file.", e);
            }

            // mp: Test whether this is a progressively-saved image. If it is, we'll have to force a convert just to play safe.
            bool canBeLoadedWithoutExceptions = true;

            try {
                // Any decode exception, including one for non-JPEG input, marks the file for
                // re-encoding.
                var decoder = new System.Windows.Media.Imaging.JpegBitmapDecoder(new Uri(sourceFile), System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat | System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreColorProfile, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);
                decoder.Frames[0].Freeze();
            } catch (Exception) {
                canBeLoadedWithoutExceptions = false;
            }

            if (originalImageType != FileType.JPEGImage || targetWidth != image.Width || targetHeight != image.Height || !canBeLoadedWithoutExceptions) {
                float scale = Math.Max(((float)targetWidth / (float)image.Width), ((float)targetHeight / (float)image.Height));

                if (scale < 1.0f) {
                    // Sizes are truncated toward zero: 1536.0 stays 1536, and 767.9 becomes 767.
                    image = ImageUtils.ResizeImage(image, ((int)(image.Width * scale)), ((int)(image.Height * scale)));
                }

                string temporaryFile = FileUtils.GetTempFileName() + ".jpg";
                image.Save(temporaryFile, jpegEncoder, jpegEncoderParams);
                // The image is disposed only after it has been written to the temp file.
                image.Dispose();

                return temporaryFile;
            } else {
                string temporaryFile = FileUtils.GetTempFileName() + ".jpg";
                image.Save(temporaryFile, jpegEncoder, jpegEncoderParams);
                image.Dispose();

                return temporaryFile;
            }
        }

        public static string ConvertImageFileToJPG(string sourceFile, int targetWidth, int targetHeight) {
            FileType originalImageType = FileTypeUtils.GetFileTypeFromFilename(sourceFile);

            Image image;
            try {
                image = Image.FromFile(sourceFile);
            } catch (Exception e) {
                throw new ArgumentException("Invalid image file.", e);
            }

            // Resizes to the exact target size, so the aspect ratio can change: an 800x600 PNG
            // becomes 1024x768.
            if (originalImageType != FileType.JPEGImage || targetWidth != image.Width || targetHeight != image.Height) {
                image = ImageUtils.ResizeImage(image, targetWidth, targetHeight);
                // A new temp path with ".jpg" appended.
                string temporaryFile = FileUtils.GetTempFileName() + ".jpg";
                image.Save(temporaryFile, jpegEncoder, jpegEncoderParams);
                image.Dispose();
                return temporaryFile;
            } 
            else {
                // This path returns sourceFile itself, so callers that delete the result must
                // first check it is not the source.
                image.Dispose();
                return sourceFile;
            }
        }

    }
}

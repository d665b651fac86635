/*
 * Converts between image file bytes, GDI+ Image and Bitmap objects and WPF BitmapSource objects,
 * and resizes images. File loading reads the whole file and accepts it only if its leading bytes
 * match the JPEG or GIF signature checked by ensureValidImage; it can return a built-in image
 * instead of failing. ResizeImageAndConvertToJpeg decodes bytes into a Bitmap, lets rescaleImage
 * scale it to cover the target box with its aspect ratio kept and centred, and then re-encodes the
 * result as JPEG. All members are static and share no state beyond constants.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace R3.Avalanche.Utils
{
    public class ImageUtils
    {
        /// <summary>
        /// Frees a GDI object handle; it releases the HBITMAP created by Bitmap.GetHbitmap, which
        /// the garbage collector does not track.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);
        /// <summary>
        /// Target size for ResizeImageToDefaultImageSizeAndConvertToJpeg; both sides are equal, so
        /// the result is always square.
        /// </summary>
        private const int DEFAULT_IMAGE_HEIGHT = 256;
        private const int DEFAULT_IMAGE_WIDTH = 256;

        /// <summary>
        /// Returns the bytes of a JPEG or GIF file. With use_default_if_invalid true, a missing or
        /// unreadable file, or a file of another type, yields the built-in fallback bytes. With it
        /// false, a file of another type throws ArgumentException, and an I/O failure is reported
        /// and yields null. Exceptions that are not IOException, such as access denial, propagate
        /// in both modes.
        /// </summary>
        public static byte[] GetImageDataFromFile(string path, bool use_default_if_invalid)
        {
            try
            {
                // FileNotFoundException and DirectoryNotFoundException derive from IOException, so
                // a missing file or folder lands in the outer catch below.
                FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                byte[] file_data = new byte[fs.Length];
                fs.Read(file_data,0, (int)fs.Length);
                fs.Close();
                try
                {
                    ensureValidImage(file_data);
                }
                catch (ArgumentException invalid)
                {
                    // Rethrowing keeps the ArgumentException, which the outer catch does not
                    // handle, so it reaches the caller.
                    if (!use_default_if_invalid)
                        throw;
                    // Wrapping the rejection in an IOException routes it to the outer catch, so an
                    // unsupported type and an unreadable file share the fallback path.
                    throw new IOException(invalid.Message, invalid);
                }
                return file_data;
            }
            catch (IOException ex)
            {
                if (use_default_if_invalid)
                {
                    // Fallback image returned whenever the default is requested and the file
                    // cannot be used; a new array is built on each call, so a caller may modify
                    // it.
                    byte[] nophoto = new byte[] { 71, 73, 70, 56, 57, 97, 50, 0, 50, 0, 196, 0, 0, 
                        90, 96, 155, 138, 144, 211, 253, 253, 255, 208, 212, 255, 
                        243, 244, 255, 196, 200, 233, 226, 228, 254, 234, 236, 255, 
                        170, 175, 216, 222, 225, 254, 217, 221, 254, 205, 208, 249, 
                        212, 216, 254, 180, 184, 223, 217, 218, 233, 110, 118, 191, 
                        201, 204, 241, 125, 133, 206, 228, 229, 245, 209, 212, 246, 
                        135, 139, 181, 153, 158, 213, 233, 234, 243, 238, 240, 255, 
                        230, 232, 254, 190, 193, 228, 225, 226, 238, 209, 210, 228, 
                        247, 248, 255, 221, 222, 243, 213, 216, 244, 240, 241, 246, 
                        33, 249, 4, 0, 0, 0, 0, 0, 44, 0, 0, 0, 0, 50, 0, 50, 0, 0, 5, 
                        255, 32, 33, 142, 34, 103, 158, 167, 192, 169, 66, 235, 190, 
                        112, 28, 175, 36, 106, 175, 184, 172, 239, 110, 206, 17, 191, 
                        27, 138, 197, 43, 194, 124, 40, 224, 141, 181, 50, 58, 145, 194, 
                        97, 206, 249, 100, 10, 149, 62, 234, 43, 219, 130, 94, 75, 205, 
                        166, 243, 178, 41, 152, 11, 14, 77, 244, 166, 36, 1, 181, 2, 66, 
                        161, 145, 169, 87, 2, 248, 74, 165, 81, 248, 4, 109, 64, 110, 
                        34, 23, 112, 29, 21, 14, 28, 126, 34, 14, 119, 121, 1, 21, 125, 
                        31, 35, 63, 130, 23, 4, 23, 132, 84, 25, 144, 31, 157, 158, 22, 
                        26, 120, 162, 121, 18, 157, 130, 151, 152, 169, 84, 16, 122, 21, 
                        117, 14, 159, 22, 25, 17, 17, 120, 181, 17, 21, 26, 7, 31, 150, 
                        151, 168, 169, 7, 153, 60, 28, 22, 173, 162, 17, 8, 22, 202, 22, 
                        14, 180, 206, 206, 1, 202, 169, 211, 23, 193, 7, 7, 69, 38, 5, 
                        122, 182, 180, 15, 201, 202, 26, 21, 207, 206, 15, 13, 18, 22, 
                        193, 152, 214, 215, 215, 217, 4, 8, 199, 222, 15, 17, 203, 22, 
                        13, 228, 15, 250, 17, 26, 18, 24, 215, 213, 218, 93, 195, 48, 
                        236, 199, 184, 114, 15, 0, 36, 212, 176, 172, 64, 62, 125, 15, 
                        10, 244, 19, 120, 224, 31, 134, 139, 51, 172, 124, 64, 16, 1, 
                        34, 128, 143, 10, 53, 48, 148, 176, 33, 0, 66, 125, 0, 26, 255, 
                        116, 240, 103, 177, 226, 69, 140, 68, 112, 156, 32, 240, 1, 130, 
                        71, 144, 0, 14, 245, 147, 16, 234, 153, 199, 67, 43, 95, 190, 52, 
                        128, 193, 64, 23, 21, 108, 62, 220, 195, 249, 241, 193, 6, 7, 22, 
                        36, 240, 236, 214, 49, 225, 131, 10, 27, 86, 18, 189, 104, 160, 
                        107, 87, 153, 108, 104, 130, 202, 64, 1, 36, 130, 167, 14, 164, 
                        78, 53, 89, 53, 97, 206, 172, 29, 188, 202, 53, 144, 32, 10, 137, 
                        11, 225, 28, 108, 216, 139, 118, 167, 132, 14, 84, 81, 190, 117, 
                        160, 96, 110, 130, 195, 117, 1, 221, 253, 112, 0, 148, 6, 7, 144, 
                        33, 239, 196, 240, 183, 155, 96, 0, 103, 61, 116, 72, 64, 151, 
                        46, 226, 196, 37, 42, 97, 178, 64, 89, 100, 26, 145, 254, 12, 72, 
                        128, 96, 25, 231, 94, 205, 10, 62, 35, 86, 64, 233, 238, 175, 
                        117, 81, 59, 164, 81, 203, 85, 66, 1, 91, 151, 41, 20, 216, 224, 
                        33, 246, 225, 216, 200, 21, 136, 166, 22, 16, 3, 43, 202, 91, 
                        139, 118, 136, 87, 21, 231, 240, 13, 12, 20, 36, 215, 206, 125, 
                        208, 109, 96, 237, 46, 178, 142, 43, 55, 129, 135, 113, 151, 49, 
                        23, 128, 48, 161, 56, 247, 247, 218, 191, 87, 11, 40, 80, 60, 
                        50, 213, 156, 19, 76, 175, 14, 146, 66, 153, 13, 237, 193, 167, 
                        93, 118, 12, 48, 71, 81, 69, 46, 25, 192, 74, 255, 3, 8, 120, 
                        160, 31, 3, 28, 5, 71, 199, 122, 237, 101, 247, 30, 129, 12, 20, 
                        184, 206, 129, 66, 21, 101, 192, 111, 10, 204, 242, 72, 91, 31, 
                        81, 176, 71, 6, 255, 77, 144, 161, 2, 24, 102, 232, 226, 129, 8, 
                        118, 88, 84, 2, 191, 121, 96, 99, 6, 8, 32, 160, 7, 2, 124, 212, 
                        113, 198, 4, 21, 174, 232, 226, 144, 12, 212, 231, 210, 80, 30, 
                        210, 85, 163, 141, 30, 0, 57, 65, 25, 103, 164, 24, 36, 145, 67, 
                        14, 192, 128, 69, 50, 206, 69, 87, 136, 21, 48, 217, 30, 144, 11, 
                        252, 7, 1, 128, 64, 82, 73, 164, 149, 3, 12, 32, 99, 146, 94, 
                        205, 182, 13, 3, 54, 182, 215, 164, 147, 19, 44, 224, 164, 153, 
                        12, 160, 153, 103, 154, 106, 114, 165, 165, 103, 199, 177, 248, 
                        165, 7, 112, 194, 73, 167, 138, 86, 158, 153, 231, 158, 124, 166, 
                        201, 102, 87, 249, 125, 166, 221, 2, 13, 84, 202, 158, 138, 120, 
                        42, 218, 232, 166, 105, 106, 41, 91, 2, 3, 110, 194, 77, 0, 8, 0, 
                        73, 104, 166, 104, 114, 202, 41, 164, 128, 206, 198, 157, 168, 
                        141, 208, 82, 193, 4, 137, 106, 170, 234, 173, 173, 30, 7, 234, 
                        128, 11, 180, 114, 71, 71, 29, 65, 96, 103, 162, 169, 222, 106, 
                        172, 164, 2, 178, 152, 129, 60, 213, 53, 32, 172, 177, 208, 110, 
                        10, 234, 174, 2, 102, 56, 203, 138, 60, 110, 97, 6, 1, 4, 209, 
                        118, 59, 64, 178, 44, 178, 200, 192, 4, 16, 144, 136, 83, 6, 5, 
                        44, 160, 174, 183, 198, 194, 215, 98, 134, 3, 244, 154, 30, 0, 1, 
                        160, 251, 44, 187, 183, 114, 247, 46, 188, 117, 178, 198, 20, 5, 
                        8, 100, 176, 237, 2, 248, 230, 187, 111, 149, 11, 64, 80, 0, 2, 
                        20, 52, 204, 99, 29, 247, 22, 204, 41, 170, 123, 38, 12, 65, 29, 
                        149, 78, 152, 238, 186, 18, 111, 74, 165, 158, 124, 170, 187, 
                        173, 25, 232, 154, 161, 46, 193, 29, 123, 92, 229, 173, 39, 111, 
                        235, 242, 186, 40, 167, 204, 39, 188, 140, 178, 124, 242, 205, 
                        49, 203, 220, 104, 205, 221, 194, 172, 243, 207, 64, 7, 45, 180, 
                        183, 33, 0, 0, 59 };
                    return nophoto;
                }

                // Reached only when no default was requested: the exception goes to
                // Devel.DebugWriteException and null tells the caller the load failed.
                Devel.DebugWriteException("Error loading image file to byte array", ex);
                return null;
            }
        }

        /// <summary>
        /// Accepts data whose leading bytes match the JPEG signature or the text GIF. It rejects
        /// everything else with ArgumentException, which GetImageDataFromFile turns into either a
        /// thrown error or the fallback image.
        /// </summary>
        private static void ensureValidImage(byte[] file_data)
        {
            // Each char of the header string is cast to a byte, so this compares against bytes
            // 0xFF 0xD8, the marker that begins a JPEG file.
            if (firstBytesEqual(file_data, "ÿØ")) // Yes, this is weird, but for some bizarro reason JPEG draws here right
                return;
            if (firstBytesEqual(file_data, "GIF"))
                return;
            throw new ArgumentException("Unsupported image file - valid types are JPG and GIF");
        }

        /// <summary>
        /// Compares each header char, narrowed to a byte, with the data byte at the same position;
        /// it stops at the first mismatch and returns true when all match. The data array must be
        /// at least as long as the header.
        /// </summary>
        private static bool firstBytesEqual(byte[] file_data, string known_header)
        {
            for (int i = 0; i < known_header.Length; i++)
                if ((byte)known_header[i] != file_data[i])
                    return false;
            return true;
        }

        /// <summary>
        /// Produces a 256 by 256 JPEG that fills the square, cutting the overflow off the longer
        /// side.
        /// </summary>
        public static byte[] ResizeImageToDefaultImageSizeAndConvertToJpeg(byte[] sourceImage)
        {
            return ResizeImageAndConvertToJpeg(sourceImage, DEFAULT_IMAGE_WIDTH, DEFAULT_IMAGE_HEIGHT);
        }

        /// <summary>
        /// Decodes any format GDI+ can read, then scales and centre-crops it to the target box
        /// through rescaleImage, and returns JPEG bytes. Note the parameter order: height first,
        /// then width.
        /// </summary>
        public static byte[] ResizeImageAndConvertToJpeg(byte[] sourceImage, int toHeight, int toWidth)
        {
            using (MemoryStream mem = new MemoryStream(sourceImage))
            {
                using (Bitmap origImage = new Bitmap(mem))
                {
                    // The rescaled Bitmap is a separate new object, so it stays usable after
                    // origImage is disposed at the end of this block.
                    Bitmap newImage = rescaleImage(origImage, toHeight, toWidth);
                    using (MemoryStream newMem = new MemoryStream())
                    {
                        newImage.Save(newMem, ImageFormat.Jpeg);
                        // ToArray copies only the bytes written, not the stream's whole internal
                        // buffer.
                        return newMem.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Scales the source so it covers the whole target box while keeping its aspect ratio, then
        /// centres it so the overflow on one axis is cut off equally at both edges. Example: a
        /// source 400 wide by 200 high going into 256 by 256 fails the portrait test, because
        /// 200*256 = 51200 is not greater than 400*256 = 102400. So newW = 256 * 400/200 = 512 and
        /// newH stays 256.
        /// </summary>
        private static Bitmap rescaleImage(Bitmap sourceImage, int toHeight, int toWidth)
        {
            // Start from the target size; the branch below then replaces one of the two with the
            // scaled length on the axis that overflows. The long casts in the test keep the
            // cross-multiplied sizes from overflowing int.
            double newW = toWidth;
            double newH = toHeight;

            //source image is more portrait than target aspect ratio
            if ((long)sourceImage.Height * toWidth > (long)sourceImage.Width * toHeight)
                newH = toWidth * ((float)(sourceImage.Height)/(float)(sourceImage.Width));
            //source image is more landscape than target aspect ratio
            else
                newW = toHeight * ((float)(sourceImage.Width) / (float)(sourceImage.Height)); 

            double topCrop, leftCrop;
            // The changed axis is the one that overflows the box, so it gets the negative offset.
            // A square source into a square box takes the landscape branch with newW equal to
            // toWidth, falls to the else here, and gets both offsets 0.
            if (newW != toWidth)
            {
                double center = newW / 2;
                // For the 400 by 200 example, center = 256, so leftCrop = 128 - 256 = -128 and 128
                // pixels spill off each side.
                leftCrop = (toWidth / 2d) - center;
                topCrop = 0;
            }
            else
            {
                double center = newH / 2;
                // For a source 200 wide by 400 high into 256 by 256, newH = 512, so topCrop = 128
                // - 256 = -128.
                topCrop = (toHeight / 2d) - center;
                leftCrop = 0;
            }

            Bitmap newImage = new Bitmap(toWidth, toHeight);
            Graphics g = Graphics.FromImage(newImage);
            // Any pixel the drawn image does not reach, such as an edge left by truncating the
            // offsets and sizes to int below, stays black.
            g.Clear(Color.Black);
            g.DrawImage(sourceImage, (int)leftCrop, (int)topCrop, (int)newW, (int)newH);
            g.Flush();
            // Only the Graphics is disposed; the bitmap it drew into is returned and belongs to
            // the caller.
            g.Dispose();
            return newImage;
        }

        /// <summary>
        /// Builds a GDI+ Bitmap from a WPF BitmapImage by encoding it as an in-memory BMP that GDI+
        /// can decode.
        /// </summary>
        public static System.Drawing.Bitmap GetBitmapFromBitmapImage(BitmapImage source)
        {
            using (MemoryStream outStream = new System.IO.MemoryStream())
            {
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(source));
                enc.Save(outStream);
                return new System.Drawing.Bitmap(outStream);
            }
        }

        /// <summary>
        /// Converts a GDI+ Bitmap to a WPF BitmapSource through a GDI HBITMAP handle. The finally
        /// block deletes that handle whether or not the conversion throws, and hBitmap starts at
        /// zero so that a failure inside GetHbitmap skips the delete.
        /// </summary>
        public static BitmapSource GetBitmapImageFromBitmap(System.Drawing.Bitmap photo)
        {
            IntPtr hBitmap = IntPtr.Zero;
            try
            {
                hBitmap = photo.GetHbitmap();
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                if (hBitmap != IntPtr.Zero)
                    DeleteObject(hBitmap);
            }
        }

        /// <summary>
        /// Encodes any Image as JPEG bytes, whatever its original format.
        /// </summary>
        public static byte[] GetImageDataFromBitmap(Image image)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                image.Save(ms, ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The MemoryStream is not disposed here; GDI+ needs the stream an image was loaded from
        /// for as long as the image lives.
        /// </summary>
        public static Image GetBitmapFromImageData(byte[] data)
        {
            return Image.FromStream(new MemoryStream(data));
        }


        /// <summary>
        /// Linear search of the installed GDI+ encoders by exact, case-sensitive MIME type such as
        /// image/jpeg; returns null when none matches.
        /// </summary>
        public static ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            foreach (ImageCodecInfo info in ImageCodecInfo.GetImageEncoders())
                if (info.MimeType == mimeType)
                    return info;
            return null;
        }

        /// <summary>
        /// Stretches to exactly width by height without keeping the aspect ratio, unlike
        /// rescaleImage. When the size already matches, it still returns a new Bitmap copy, so the
        /// caller always owns an object separate from source.
        /// </summary>
        public static Bitmap ResizeImage(Image source, int width, int height)
        {
            if (source.Width != width || source.Height != height)
            {
                Bitmap map = new Bitmap(width, height);
                Graphics g = Graphics.FromImage(map);
                g.DrawImage(source, 0, 0, map.Width, map.Height);
                g.Flush();
                g.Dispose();
                return map;
            }
            else
                return new Bitmap(source);
        }

        /// <summary>
        /// Loads any format GDI+ can read, saves it as JPEG in a new temp file and returns that
        /// path; the caller owns the file. Any load failure, including a missing file, is reported
        /// as ArgumentException.
        /// </summary>
        public static string ConvertImageToJPG(string sourceFile)
        {
            Image img;
            try
            {
                img = Image.FromFile(sourceFile);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Invalid image file.", ex);
            }
            string destFile = FileUtils.GetTempFileName() + ".jpg";
            img.Save(destFile, ImageFormat.Jpeg);
            // Image.FromFile keeps the source file open until the image is disposed.
            img.Dispose();
            return destFile;
        }

        
    }
}

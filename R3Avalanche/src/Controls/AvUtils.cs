/*
 * Draws an image with GDI+ while scaling its alpha channel through a colour matrix.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace R3.Avalanche.Controls
{
  public class AvUtils
  {
    /// <summary>
    /// The fade value multiplies each pixel's alpha: 1 keeps the image as it is and 0.5 draws it
    /// half transparent. The source rectangle starts at the image origin and uses the same w and h
    /// as the destination, so the image is cropped rather than scaled.
    /// </summary>
    public static void DrawImageFaded(Graphics g, int x, int y, int w, int h, Image pic, float fade)
    {
      // cmPic is The ColorMatrix to adjust
      ColorMatrix cmPic = new ColorMatrix(new[] {
                                                  new[] { 1.0f, 0.0f, 0.0f, 0.0f, 0.00f },
                                                  new[] { 0.0f, 1.0f, 0.0f, 0.0f, 0.00f },
                                                  new[] { 0.0f, 0.0f, 1.0f, 0.0f, 0.00f },
                                                  new[] { 0.0f, 0.0f, 0.0f, fade, 0.00f },
                                                  new[] { 0.0f, 0.0f, 0.0f, 0.0f, 1.00f },
                                                });

      // iaPic is the ImageAttributes object
      ImageAttributes iaPic = new ImageAttributes();

      iaPic.SetColorMatrix(cmPic, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

      g.DrawImage(pic, new Rectangle(x, y, w, h), 0, 0, w, h, GraphicsUnit.Pixel, iaPic);
    }
  }
}

/*
 * Small helpers for the plugin loader. One pair runs a delegate on the thread that an
 * ISynchronizeInvoke belongs to and returns its result; the other turns images into PNG byte
 * arrays and back.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Plugin.Loader
{
    internal static class InternalInvokeUtils<T>
    {
        /// <summary>
        /// When InvokeRequired, the call is marshalled with Invoke, which waits for it to finish,
        /// so the closure has set return_value before it is read. Otherwise methodcaller runs
        /// directly on the current thread.
        /// </summary>
        public static T InvokeWithReturn(ISynchronizeInvoke invoker, Types.ActionWithResult<T> methodcaller)
        {
            if (invoker.InvokeRequired)
            {
                T return_value = default(T);
                Action x = delegate ()
                {
                    return_value = methodcaller();
                };
                invoker.Invoke(x, null);

                return return_value;
            }
            else
            {
                return methodcaller();
            }
        }
    }

    internal static class InternalInvokeUtils<T, V>
    {
        /// <summary>
        /// Same as the single-type version, except that the closure captures argument and passes it
        /// to methodcaller.
        /// </summary>
        public static T InvokeWithReturn(ISynchronizeInvoke invoker, Types.ActionWithResult<T,V> methodcaller, V argument)
        {
            if (invoker.InvokeRequired)
            {
                T return_value = default(T);
                Action x = delegate ()
                {
                    return_value = methodcaller(argument);
                };
                invoker.Invoke(x, null);

                return return_value;
            }
            else
            {
                return methodcaller(argument);
            }
        }
    }

    internal class InternalImageUtils
    {
        /// <summary>
        /// Always encodes as PNG, whatever the image's source format.
        /// </summary>
        public static byte[] GetImageDataFromBitmap(Image image)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The MemoryStream is not disposed, since an Image made by FromStream needs its stream to
        /// stay open for the image's lifetime.
        /// </summary>
        public static Image GetBitmapFromImageData(byte[] data)
        {
            return Image.FromStream(new MemoryStream(data));
        }
    }
}

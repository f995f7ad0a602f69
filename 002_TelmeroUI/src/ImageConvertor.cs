/*
 * Converts between byte arrays and WPF BitmapImage objects, and makes grayscale copies of 32-bit
 * BGRA bitmaps. ImageFromBuffer keeps its MemoryStream attached as StreamSource, which is what
 * lets BufferFromImage read the same bytes back later. Images without a StreamSource yield null
 * there.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Telmero.UI
{
    public static class ImageConvertor
    {
        public static BitmapImage ImageFromBuffer(Byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
                return null;
            // The stream is not disposed because the image goes on referencing it as StreamSource.
            var stream = new MemoryStream(bytes);
            var image = new BitmapImage();
            
            // BitmapImage.StreamSource must be in a BeginInit/EndInit block
            image.BeginInit();
            image.StreamSource = stream;
            image.EndInit();
            
            return image;
        }
        
        /// <summary>
        /// Yields bytes only when the image still has a non-empty StreamSource; otherwise returns
        /// null. The stream is rewound first, as decoding leaves it at its end.
        /// </summary>
        public static byte[] BufferFromImage(BitmapImage imageSource)
        {
            Stream stream = imageSource.StreamSource;
            byte[] buffer = null;
            
            if (stream != null && stream.Length > 0)
            {
                stream.Position = 0;
                // The leaveOpen flag keeps the underlying stream usable, so the buffer can be read
                // again on a later call.
                using (BinaryReader br = new BinaryReader(stream, System.Text.Encoding.UTF8, true))
                    buffer = br.ReadBytes((Int32)stream.Length);
            }
            return buffer;
        }

        public static ImageSource ConvertToGrayScale(ImageSource image)
        {
            
            if (image is BitmapSource)
            {
                BitmapSource bitMapImage = (BitmapSource)image;
                if (bitMapImage.Format == PixelFormats.Bgra32)
                {
                    // Four bytes per pixel in B, G, R, A order, with rows packed tightly so the
                    // stride is the width times 4.
                    byte[] bits = new byte[bitMapImage.PixelHeight * bitMapImage.PixelWidth * 4];
                    byte[] grayPixeleValues = new byte[bits.Length];
                    bitMapImage.CopyPixels(bits, (int)(bitMapImage.PixelWidth) * 4, 0);

                    for (int n = 3; n < bits.Length; n = n + 4)
                    {
                        // Gray is the integer mean of the three colour bytes, and alpha is copied
                        // unchanged. For example, B 30, G 60 and R 91 sum to 181 and give 60.
                        int pixel = (int)(bits[n - 3]) + (int)(bits[n - 2]) + (int)(bits[n - 1]);

                        if (pixel != 0)
                        {
                            pixel = pixel / 3;
                        }
                        grayPixeleValues[n] = bits[n];
                        grayPixeleValues[n - 3] = (byte)pixel;
                        grayPixeleValues[n - 2] = (byte)pixel;
                        grayPixeleValues[n - 1] = (byte)pixel;
                    }
                    // The result is always tagged 96 DPI whatever the source resolution. Formats
                    // other than Bgra32 and non-bitmap sources fall through and come back as the
                    // same instance.
                    return BitmapSource.Create(bitMapImage.PixelWidth, bitMapImage.PixelHeight, 96, 96, PixelFormats.Bgra32, null, grayPixeleValues, bitMapImage.PixelWidth * 4);
                }

            }
            return image;
        }
    }
}

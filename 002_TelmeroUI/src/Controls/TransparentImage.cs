/*
 * Image control that ignores pointer hits on see-through pixels. Each Source change copies the
 * bitmap into a byte cache in Bgra32 layout, and HitTestCore reads the alpha byte under the
 * pointer from that cache, counting a hit only when it is above AlphaChanel. With AllowAlphaChanel
 * false, the base Image hit test is used instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Telmero.UI.Controls
{
    public class TransparentImage : Image
    {
        static TransparentImage()
        {
            // Hooks the Source change callback for this type, so the pixel cache is rebuilt
            // whenever Source is set, including when it is cleared.
            SourceProperty.OverrideMetadata(typeof(TransparentImage),
            new FrameworkPropertyMetadata(OnSourceChanged));
            
        }

        /// <summary>
        /// Row-by-row copy of the current bitmap in Bgra32 or Pbgra32 layout; null when Source is
        /// not a BitmapSource.
        /// </summary>
        private byte[] pixels;

        public static readonly DependencyProperty AlphaChanelProperty =
            DependencyProperty.Register("AlphaChanel", typeof(int), typeof(TransparentImage),
            new FrameworkPropertyMetadata(0));

        public static readonly DependencyProperty AllowAlphaChanelProperty =
            DependencyProperty.Register("AllowAlphaChanel", typeof(bool), typeof(TransparentImage),
            new FrameworkPropertyMetadata(true));

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var me = (TransparentImage)d;
            
            var newImageSource = (ImageSource)e.NewValue;
            var bs = newImageSource as BitmapSource;

            // A source that is not a bitmap leaves no cache, so HitTestCore reports no hit while
            // alpha testing is on.
            if (bs == null)
            {
                me.pixels = null;
                return;
            }

            // Holds four bytes per pixel, alpha last: a 100×50 bitmap gives 20000 bytes with a 400-byte
            // stride.
            if (bs.Format != PixelFormats.Bgra32 && bs.Format != PixelFormats.Pbgra32)
                bs = new FormatConvertedBitmap(bs, PixelFormats.Bgra32, null, 0);
            me.pixels = new byte[bs.PixelWidth * bs.PixelHeight * 4];
            bs.CopyPixels(me.pixels, bs.PixelWidth * 4, 0);
        }

        public bool AllowAlphaChanel
        {
            get
            {
                return (bool)GetValue(AllowAlphaChanelProperty);
            }
            set
            {
                SetValue(AllowAlphaChanelProperty, value);
            }
        }
         public int AlphaChanel
        {
            get
            {
                return (int)GetValue(AlphaChanelProperty);
            }
            set
            {
                SetValue(AlphaChanelProperty, value);
            }
        }


        /// <summary>
        /// Returning null lets the hit go to whatever lies underneath this image.
        /// </summary>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            if (AllowAlphaChanel)
            {
                if (Source == null || pixels == null)
                    return null;

                var bs = (BitmapSource)Source;
                // where was the click? calc x,y
                var x = (int)Math.Min(hitTestParameters.HitPoint.X * bs.PixelWidth / RenderSize.Width, bs.PixelWidth - 1);
                var y = (int)Math.Min(hitTestParameters.HitPoint.Y * bs.PixelHeight / RenderSize.Height, bs.PixelHeight - 1);
                // The alpha channel is the fourth byte of each pixel in both accepted formats.
                var alpha = pixels[4 * (y * bs.PixelWidth + x) + 3];
                
                // Pixels at or below the threshold let the hit pass through; with the default of
                // 0, only fully transparent pixels do.
                if (alpha <= AlphaChanel)
                    return null;
                return new PointHitTestResult(this, hitTestParameters.HitPoint);
            }
            else
            {
                return base.HitTestCore(hitTestParameters);
            }
        }


  
    }
}

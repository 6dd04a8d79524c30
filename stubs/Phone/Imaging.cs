// Stand-in for the phone's bitmaps (System.Windows.Media.Imaging): BitmapImage decodes PNG or JPEG
// from the stream's current position, WriteableBitmap copies its pixels and SaveJpeg encodes them.
// The decoding and encoding are handed on to StbImageSharp and StbImageWriteSharp.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace System.Windows.Media
{
    public abstract class ImageSource : DependencyObject
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : System.Windows.Media.ImageSource
    {
        /// <summary>RGBA pixels, four bytes each, row by row.</summary>
        internal byte[] Rgba = new byte[0];

        public int PixelWidth { get; internal set; }
        public int PixelHeight { get; internal set; }

        public void SetSource(Stream streamSource)
        {
            ImageResult image = ImageResult.FromStream(streamSource, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            Rgba = image.Data;
            PixelWidth = image.Width;
            PixelHeight = image.Height;
        }
    }

    public sealed class BitmapImage : BitmapSource
    {
    }

    public sealed class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(BitmapSource source)
        {
            Rgba = (byte[])source.Rgba.Clone();
            PixelWidth = source.PixelWidth;
            PixelHeight = source.PixelHeight;
        }
    }

    public static class Extensions
    {
        /// <summary>Encodes the bitmap as a JPEG; it must be saved at its own pixel size.</summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            if (targetWidth != bitmap.PixelWidth || targetHeight != bitmap.PixelHeight)
            {
                throw new NotSupportedException("the stand-in saves a bitmap at its own size only");
            }
            new ImageWriter().WriteJpg(bitmap.Rgba, bitmap.PixelWidth, bitmap.PixelHeight, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, targetStream, quality);
        }
    }
}

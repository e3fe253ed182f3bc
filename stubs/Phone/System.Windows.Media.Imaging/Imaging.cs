// Stand-in for the phone SDK's System.Windows.Media.Imaging: bitmaps keep their source (no decoding); SaveJpeg writes bytes.
using System;
using System.IO;
using System.Windows;

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
        internal byte[] Bytes;

        public int PixelWidth { get; internal set; }
        public int PixelHeight { get; internal set; }

        /// <summary>Keeps the bytes; empty or unreadable data fails like a failed decode.</summary>
        public void SetSource(Stream streamSource)
        {
            MemoryStream copy = new MemoryStream();
            streamSource.CopyTo(copy);
            if (copy.Length == 0)
            {
                throw new InvalidOperationException("The image data is empty.");
            }
            Bytes = copy.ToArray();
            PixelWidth = 1;
            PixelHeight = 1;
        }
    }

    public sealed class BitmapImage : BitmapSource
    {
        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }

        public override string ToString()
        {
            return UriSource != null ? UriSource.OriginalString : "(image)";
        }
    }

    public sealed class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(BitmapSource source)
        {
            Bytes = source.Bytes;
            PixelWidth = source.PixelWidth;
            PixelHeight = source.PixelHeight;
        }

        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
        }
    }

    public static class Extensions
    {
        /// <summary>Writes the bitmap's bytes (or a minimal JPEG marker pair when it has none).</summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            byte[] bytes = bitmap.Bytes ?? new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 };
            targetStream.Write(bytes, 0, bytes.Length);
        }
    }
}

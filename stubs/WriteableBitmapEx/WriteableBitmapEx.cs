// Stand-in for the WriteableBitmapEx library (not served here): the members the waveform legend calls,
// drawing for real into the bitmap's back buffer.
using System;
using System.Runtime.InteropServices;

namespace System.Windows.Media.Imaging
{
    public static class BitmapFactory
    {
        /// <summary>
        /// A new 96 dpi Pbgra32 bitmap.
        /// </summary>
        public static WriteableBitmap New(int pixelWidth, int pixelHeight)
        {
            return new WriteableBitmap(Math.Max(1, pixelWidth), Math.Max(1, pixelHeight), 96, 96, PixelFormats.Pbgra32, null);
        }
    }

    /// <summary>
    /// Holds the bitmap locked for drawing until disposed.
    /// </summary>
    public sealed class BitmapContext : IDisposable
    {
        private readonly WriteableBitmap m_bitmap;

        internal BitmapContext(WriteableBitmap bitmap)
        {
            m_bitmap = bitmap;
            m_bitmap.Lock();
        }

        public void Dispose()
        {
            m_bitmap.AddDirtyRect(new Int32Rect(0, 0, m_bitmap.PixelWidth, m_bitmap.PixelHeight));
            m_bitmap.Unlock();
        }
    }

    public static class WriteableBitmapExtensions
    {
        public static BitmapContext GetBitmapContext(this WriteableBitmap bitmap)
        {
            return new BitmapContext(bitmap);
        }

        /// <summary>
        /// Sets every pixel to transparent.
        /// </summary>
        public static void Clear(this WriteableBitmap bitmap)
        {
            Fill(bitmap, 0, 0, bitmap.PixelWidth, bitmap.PixelHeight, 0);
        }

        /// <summary>
        /// Fills the rectangle between the corners (x1, y1) and (x2, y2), in either order, clipped to the bitmap.
        /// </summary>
        public static void FillRectangle(this WriteableBitmap bitmap, int x1, int y1, int x2, int y2, Color color)
        {
            var alpha = color.A + 1;
            var pixel = (color.A << 24) | ((color.R * alpha >> 8) << 16) | ((color.G * alpha >> 8) << 8) | (color.B * alpha >> 8);
            Fill(bitmap, Math.Min(x1, x2), Math.Min(y1, y2), Math.Max(x1, x2), Math.Max(y1, y2), pixel);
        }

        private static void Fill(WriteableBitmap bitmap, int left, int top, int right, int bottom, int pixel)
        {
            left = Math.Max(0, left);
            top = Math.Max(0, top);
            right = Math.Min(bitmap.PixelWidth, right);
            bottom = Math.Min(bitmap.PixelHeight, bottom);
            if (left >= right || top >= bottom)
            {
                return;
            }

            var row = new int[right - left];
            for (var i = 0; i < row.Length; i++)
            {
                row[i] = pixel;
            }

            bitmap.Lock();
            for (var y = top; y < bottom; y++)
            {
                Marshal.Copy(row, 0, bitmap.BackBuffer + y * bitmap.BackBufferStride + left * 4, row.Length);
            }

            bitmap.AddDirtyRect(new Int32Rect(left, top, right - left, bottom - top));
            bitmap.Unlock();
        }
    }
}

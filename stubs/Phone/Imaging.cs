// Stand-in for the phone's imaging (BitmapImage, WriteableBitmap, the SaveJpeg extension and
// PictureDecoder), handing the decoding, scaling and JPEG encoding on to SkiaSharp.
using System.IO;
using SkiaSharp;

namespace System.Windows.Media.Imaging
{
    public enum BitmapCreateOptions { None, DelayCreation, IgnoreImageCache, BackgroundCreation }

    public abstract class BitmapSource
    {
        internal SKBitmap Bitmap { get; set; }

        public int PixelWidth
        {
            get { return Bitmap == null ? 0 : Bitmap.Width; }
        }

        public int PixelHeight
        {
            get { return Bitmap == null ? 0 : Bitmap.Height; }
        }

        public void SetSource(Stream streamSource)
        {
            Bitmap = SKBitmap.Decode(streamSource);
        }
    }

    public sealed class BitmapImage : BitmapSource
    {
        /// <summary>
        /// CreateOptions is only stored here: SetSource decodes at once whatever it holds, unlike
        /// the phone, where DelayCreation and BackgroundCreation change when the image is decoded.
        /// </summary>
        public BitmapCreateOptions CreateOptions { get; set; }
    }

    public sealed class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(BitmapSource source)
        {
            Bitmap = source.Bitmap == null ? null : source.Bitmap.Copy();
        }

        internal WriteableBitmap(SKBitmap bitmap)
        {
            Bitmap = bitmap;
        }
    }

    public static class Extensions
    {
        /// <summary>Writes the bitmap scaled to targetWidth x targetHeight as a JPEG of the given quality.</summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            using (SKBitmap scaled = bitmap.Bitmap.Resize(new SKImageInfo(targetWidth, targetHeight), new SKSamplingOptions(SKFilterMode.Linear)))
            using (SKImage image = SKImage.FromBitmap(scaled))
            using (SKData data = image.Encode(SKEncodedImageFormat.Jpeg, quality))
            {
                data.SaveTo(targetStream);
            }
        }
    }
}

namespace Microsoft.Phone
{
    using System.Windows.Media.Imaging;

    public static class PictureDecoder
    {
        public static WriteableBitmap DecodeJpeg(Stream source)
        {
            return new WriteableBitmap(SKBitmap.Decode(source));
        }
    }
}

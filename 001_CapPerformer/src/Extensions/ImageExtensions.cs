using System.Windows.Media;
using System.Windows.Media.Imaging;
using Emgu.CV;
using Emgu.CV.Structure;

namespace CapPerformer.Extensions
{
    public static class ImageExtensions
    {
        /// <summary>
        /// The image's region of interest as a WPF bitmap.
        /// </summary>
        public static BitmapSource ToBitmapSource(this Image<Bgr, byte> image)
        {
            return image.Mat.ToBitmapSource();
        }

        /// <summary>
        /// An 8-bit, three-channel (BGR) Mat as a WPF bitmap.
        /// </summary>
        public static BitmapSource ToBitmapSource(this Mat mat)
        {
            return BitmapSource.Create(mat.Width, mat.Height, 96, 96, PixelFormats.Bgr24, null, mat.GetRawData(),
                mat.Width * 3);
        }
    }
}

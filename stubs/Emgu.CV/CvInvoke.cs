// Stand-in for Emgu.CV's CvInvoke (the package is not served here): the calls CapPerformer makes,
// handed on to OpenCvSharp.
using System.Drawing;
using System.Linq;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using OpenCvSharp;

namespace Emgu.CV
{
    public static class CvInvoke
    {
        public static void Canny(Mat image, Mat edges, double threshold1, double threshold2, int apertureSize,
            bool l2Gradient)
        {
            Cv2.Canny(image.CvMat, edges.CvMat, threshold1, threshold2, apertureSize, l2Gradient);
        }

        public static void CvtColor(Mat src, Mat dst, ColorConversion code)
        {
            Cv2.CvtColor(src.CvMat, dst.CvMat, (ColorConversionCodes)code);
        }

        public static void GaussianBlur(Mat src, Mat dst, System.Drawing.Size ksize, double sigmaX)
        {
            Cv2.GaussianBlur(src.CvMat, dst.CvMat, new OpenCvSharp.Size(ksize.Width, ksize.Height), sigmaX);
        }

        public static CircleF[] HoughCircles(Mat image, HoughType method, double dp, double minDist, double param1,
            double param2, int minRadius, int maxRadius)
        {
            return Cv2.HoughCircles(image.CvMat, (HoughModes)method, dp, minDist, param1, param2, minRadius, maxRadius)
                .Select(c => new CircleF(new PointF(c.Center.X, c.Center.Y), c.Radius))
                .ToArray();
        }
    }
}

// Stand-in for Emgu.CV's enumerations (the package is not served here): the members CapPerformer
// calls, with OpenCV's own values, so they pass straight to OpenCvSharp.
namespace Emgu.CV.CvEnum
{
    public enum ColorConversion
    {
        Bgr2Gray = 6
    }

    public enum DepthType
    {
        Cv8U = 0
    }

    public enum HoughType
    {
        Gradient = 3
    }

    public enum ImreadModes
    {
        Color = 1
    }

    public enum Inter
    {
        Linear = 1
    }
}

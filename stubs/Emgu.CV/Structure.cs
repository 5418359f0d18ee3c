// Stand-in for Emgu.CV's colour and shape structures (the package is not served here).
using System.Drawing;
using OpenCvSharp;

namespace Emgu.CV.Structure
{
    public struct Bgr
    {
        public Bgr(double blue, double green, double red)
        {
            Blue = blue;
            Green = green;
            Red = red;
        }

        public Bgr(Color color) : this(color.B, color.G, color.R)
        {
        }

        public double Blue { get; }

        public double Green { get; }

        public double Red { get; }

        internal Scalar ToScalar() => new Scalar(Blue, Green, Red);
    }

    public struct CircleF
    {
        public CircleF(PointF center, float radius)
        {
            Center = center;
            Radius = radius;
        }

        public PointF Center { get; }

        public float Radius { get; }
    }
}

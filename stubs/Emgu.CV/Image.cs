// Stand-in for Emgu.CV's Image<TColor, TDepth> (the package is not served here), for 8-bit BGR
// images only. As in Emgu.CV, a region of interest (ROI) limits every operation to that part of the
// image, and the results of Rotate and Resize are new images of the region's content.
using System;
using System.Drawing;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using OpenCvSharp;

namespace Emgu.CV
{
    public class Image<TColor, TDepth> where TColor : struct where TDepth : new()
    {
        private readonly OpenCvSharp.Mat _data;
        private Rectangle _roi;

        internal Image(OpenCvSharp.Mat data)
        {
            _data = data;
            _roi = new Rectangle(0, 0, data.Cols, data.Rows);
        }

        public Image(int width, int height) : this(new OpenCvSharp.Mat(height, width, MatType.CV_8UC3))
        {
        }

        /// <summary>
        /// The Mat of the region's content, as a copy.
        /// </summary>
        public Mat Mat => new Mat(Region.Clone());

        /// <summary>
        /// A region reaching past the image is cut to the image.
        /// </summary>
        public Rectangle ROI
        {
            get => _roi;
            set => _roi = Rectangle.Intersect(value, new Rectangle(0, 0, _data.Cols, _data.Rows));
        }

        /// <summary>
        /// A header on the region's pixels: writing to it writes to the image.
        /// </summary>
        private OpenCvSharp.Mat Region => new OpenCvSharp.Mat(_data, new Rect(_roi.X, _roi.Y, _roi.Width, _roi.Height));

        /// <summary>
        /// Copies the region into the destination's region, which must be of the same size.
        /// </summary>
        public void CopyTo(Image<TColor, TDepth> destination)
        {
            Region.CopyTo(destination.Region);
        }

        public void Draw(CircleF circle, TColor color, int thickness)
        {
            Cv2.Circle(Region, (int)circle.Center.X, (int)circle.Center.Y, (int)circle.Radius, ToScalar(color), thickness);
        }

        public Image<TColor, TDepth> Resize(int width, int height, Inter interpolationType)
        {
            var resized = new OpenCvSharp.Mat();
            Cv2.Resize(Region, resized, new OpenCvSharp.Size(width, height), 0, 0, (InterpolationFlags)interpolationType);
            return new Image<TColor, TDepth>(resized);
        }

        /// <summary>
        /// Rotates the region about its centre; a positive angle turns it clockwise. The result keeps
        /// the region's size (crop), and the uncovered corners take the background colour.
        /// </summary>
        public Image<TColor, TDepth> Rotate(double angle, TColor background, bool crop)
        {
            var region = Region;
            var rotated = new OpenCvSharp.Mat();
            using (var rotation = Cv2.GetRotationMatrix2D(new Point2f(region.Cols / 2f, region.Rows / 2f), -angle, 1))
            {
                Cv2.WarpAffine(region, rotated, rotation, region.Size(), InterpolationFlags.Linear, BorderTypes.Constant,
                    ToScalar(background));
            }
            return new Image<TColor, TDepth>(rotated);
        }

        public void Save(string fileName)
        {
            if (!Cv2.ImWrite(fileName, Region))
            {
                throw new InvalidOperationException("Unable to save image " + fileName);
            }
        }

        public void SetValue(TColor color)
        {
            Region.SetTo(ToScalar(color));
        }

        private static Scalar ToScalar(TColor color)
        {
            return color is Bgr bgr ? bgr.ToScalar() : throw new NotSupportedException(typeof(TColor).Name);
        }
    }
}

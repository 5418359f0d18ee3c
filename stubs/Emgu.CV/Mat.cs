// Stand-in for Emgu.CV's Mat (the package is not served here): an OpenCvSharp matrix behind the
// members CapPerformer calls.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Emgu.CV.CvEnum;
using OpenCvSharp;

namespace Emgu.CV
{
    public class Mat
    {
        internal Mat(OpenCvSharp.Mat cvMat)
        {
            CvMat = cvMat;
        }

        public Mat(string fileName, CvEnum.ImreadModes loadType)
            : this(Cv2.ImRead(fileName, (OpenCvSharp.ImreadModes)loadType))
        {
            if (CvMat.Empty())
            {
                throw new ArgumentException("Unable to read image " + fileName, nameof(fileName));
            }
        }

        public Mat(System.Drawing.Size size, DepthType type, int channels)
            : this(new OpenCvSharp.Mat(size.Height, size.Width, MatType.MakeType((int)type, channels)))
        {
        }

        internal OpenCvSharp.Mat CvMat { get; }

        public int Height => CvMat.Rows;

        public System.Drawing.Size Size => new System.Drawing.Size(CvMat.Cols, CvMat.Rows);

        public int Width => CvMat.Cols;

        /// <summary>
        /// The pixels row after row, with no padding between rows.
        /// </summary>
        public byte[] GetRawData()
        {
            var continuous = CvMat.IsContinuous() ? CvMat : CvMat.Clone();
            var data = new byte[continuous.Total() * continuous.ElemSize()];
            Marshal.Copy(continuous.Data, data, 0, data.Length);
            return data;
        }

        public Image<TColor, TDepth> ToImage<TColor, TDepth>() where TColor : struct where TDepth : new()
        {
            return new Image<TColor, TDepth>(CvMat.Clone());
        }
    }
}

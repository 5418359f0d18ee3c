using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Media;
using CapPerformer.Extensions;
using CapPerformer.Services.Abstract;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;

namespace CapPerformer.Services
{
    /// <summary>
    /// Holds state for one loaded scan: the detected circles, the current cap index, and the manual
    /// offset and rotation of the crop.
    /// </summary>
    internal class ImageManipulationService : IImageManipulationService
    {
        private const int MoveCroppedCapStep = 2;
        private const double DropAngle = 1.0;

        private CircleF[] _foundCircles;
        private Image<Bgr, byte> _imageResizedAndReady;
        private Image<Bgr, byte> _scanWithMarkedCaps;

        private readonly SettingsProvider _settings;

        private int _upDownMovement;
        private int _leftRightMovement;
        private double _rotateAngle;
        
        private Mat _imageOriginal;
        private Image<Bgr, byte> _imageToSave;

        public ImageManipulationService(SettingsProvider settings)
        {
            _settings = settings;
        }

        public int CurrentCap { get; private set; }

        public int FoundCircles => _foundCircles?.Length ?? 0;

        public string OriginalPath { get; private set; }

        /// <summary>
        /// showNext is a relative step. A target out of range keeps the current cap. Any non-zero
        /// step resets the manual adjustments, while 0 re-crops with them kept.
        /// </summary>
        public ImageSource CropImage(int showNext)
        {
            if (_foundCircles == null || _foundCircles.Length == 0)
            {
                return null;
            }
            var nextCapCandidate = CurrentCap + showNext;
            if (0 <= nextCapCandidate && nextCapCandidate < _foundCircles.Length)
            {
                CurrentCap = nextCapCandidate;
            }
            if (showNext != 0)
            {
                _upDownMovement = 0;
                _leftRightMovement = 0;
                _rotateAngle = 0.0;
            }
            
            var radiusOfCapturedImage = _settings.RadiusOfCapturedImage;
            var color = new Bgr(190, 190, 190);

            
            // _imageToSave carries a 400 px border, so adding 400 maps scan coordinates into it.
            // Example: centre X 1000, radius 150, no offset gives 1250; the region then starts at
            // 1050 and is 700 wide, the cap plus 200 on each side, so rotation does not pull empty
            // corners into the crop.
            var xPosition = (int)_foundCircles[CurrentCap].Center.X - radiusOfCapturedImage + _leftRightMovement + 400;
            var yPosition = (int)_foundCircles[CurrentCap].Center.Y - radiusOfCapturedImage + _upDownMovement + 400;

            _imageToSave.ROI = new Rectangle(xPosition - 200, yPosition - 200, (radiusOfCapturedImage * 2) + 400, (radiusOfCapturedImage * 2) + 400);
            _imageResizedAndReady = _imageToSave.Rotate(_rotateAngle, color, true);
            // After rotation, cuts the 2r square at offset 200, which is the cap itself.
            _imageResizedAndReady.ROI = new Rectangle(200, 200, radiusOfCapturedImage * 2, radiusOfCapturedImage * 2);
            _imageResizedAndReady = _imageResizedAndReady.Resize(_settings.SizeOfReadyImage, _settings.SizeOfReadyImage, Inter.Linear);
            return _imageResizedAndReady.ToBitmapSource();
        }
        
        /// <summary>
        /// Requires LoadScan first. Circles are searched on the blurred grey image, with radii from
        /// r/2 to 1.5r and centres at least 1.7r apart, where r is RadiusOfCapturedImage.
        /// </summary>
        public async Task<ImageSource> FindCapsOnLoadedScan()
        {
            if (_imageOriginal == null)
            {
                return null;
            }
            var grayScaleImage = new Mat(_imageOriginal.Size, DepthType.Cv8U, 1);
            var scaleImage = new Mat(_imageOriginal.Size, DepthType.Cv8U, 1);
            var cannyImage = new Mat(_imageOriginal.Size, DepthType.Cv8U, 1);
            CvInvoke.CvtColor(_imageOriginal, grayScaleImage, ColorConversion.Bgr2Gray);
            var gaussianFilterSize = new Size(5, 5);
            const double gaussianFilterError = 0.1;
            CvInvoke.GaussianBlur(grayScaleImage, scaleImage, gaussianFilterSize, gaussianFilterError);
            const double threshold = 100d;
            const double thresholdLinking = 200d;
            const int apertureSize = 3;
            const bool l2Gradient = false;
            CvInvoke.Canny(scaleImage, cannyImage, threshold, thresholdLinking, apertureSize, l2Gradient);

            /*https://docs.opencv.org/2.4/modules/imgproc/doc/feature_detection.html?highlight=houghcircles#houghcircles
             * dp = 1.5 Resolution of the accumulator used to detect circles. Smaller values make result good, but detection worse 
             *
             * minDist = radius * 1.7 Distance between the found circles
             *
             * param1 = 100 Upper threshold for the internal Canny edge detector.
             *
             * param2 = 100 The smaller it is, the more false circles may be detected. How strong candidates should be to discover caps to be considered a circles 
             *
            */
            _foundCircles = CvInvoke.HoughCircles(
                scaleImage, 
                HoughType.Gradient, 
                1.5,
                _settings.RadiusOfCapturedImage * 1.7, 
                100, 
                100,
                _settings.RadiusOfCapturedImage/2, 
                (int)(_settings.RadiusOfCapturedImage * 1.5));

            _scanWithMarkedCaps = _imageOriginal.ToImage<Bgr, byte>();

            // Grey padding of 400 px per side keeps crops near the edges, with offsets, inside the
            // image.
            _imageToSave = new Image<Bgr, byte>(_imageOriginal.Width + 800, _imageOriginal.Height + 800);
            _imageToSave.SetValue(new Bgr(190, 190, 190));
            _imageToSave.ROI = new Rectangle(400, 400, _imageOriginal.Width, _imageOriginal.Height);

            _imageOriginal.ToImage<Bgr, byte>().CopyTo(_imageToSave);
            // The region is reset to the whole image so the region set later in CropImage is
            // measured from the padded origin.
            _imageToSave.ROI = new Rectangle(0, 0, _imageOriginal.Width + 800, _imageOriginal.Height + 800);

            foreach (var circle in _foundCircles)
            {
                _scanWithMarkedCaps.Draw(circle, new Bgr(System.Drawing.Color.Red), 6);
            }
            // Sorting happens after marking, and it fixes the order CropImage steps through.
            await Task.Run(SortFoundCaps);
            return _scanWithMarkedCaps.ToBitmapSource();
        } 

        public async Task LoadScan(string filePath)
        {
            OriginalPath = filePath;
            await Task.Run(() => _imageOriginal = new Mat(filePath, ImreadModes.Color));
            CurrentCap = 0;
        }

        public ImageSource MoveCapDown()
        {
            // Lowering the offset moves the crop window up, so the cap appears lower in the
            // result.
            _upDownMovement -= MoveCroppedCapStep;
            return CropImage(0);
        }

        public ImageSource MoveCapLeft()
        {
            _leftRightMovement += MoveCroppedCapStep;
            return CropImage(0);
        }

        public ImageSource MoveCapRight()
        {
            _leftRightMovement -= MoveCroppedCapStep;
            return CropImage(0);
        }

        public ImageSource MoveCapUp()
        {
            _upDownMovement += MoveCroppedCapStep;
            return CropImage(0);
        }

        public ImageSource OriginalImage()
        {
            return _imageOriginal.ToBitmapSource();
        }
        
        #region Save image

        /// <summary>
        /// Any extension other than .bmp or .png saves as .jpg. The extension is appended to
        /// fullPath.
        /// </summary>
        public void SaveImage(string fullPath, string extension)
        {
            switch (extension)
            {
                case ".bmp":
                    _imageResizedAndReady.Save(fullPath + ".bmp");
                    break;
                case ".png":
                    _imageResizedAndReady.Save(fullPath + ".png"); 
                    break;
                default:
                    _imageResizedAndReady.Save(fullPath + ".jpg");
                    break;
            }
        }

        #endregion

        public ImageSource StoopCapLeft()
        {
            _rotateAngle -= DropAngle;
            return CropImage(0);
        }

        public ImageSource StoopCapRight()
        {
            _rotateAngle += DropAngle;
            return CropImage(0);
        }

        /// <summary>
        /// Bubble sort by key 10*Y+X, giving roughly top-to-bottom, then left-to-right order.
        /// Example: (500,100) gives 1500, which comes before (50,200) at 2050. A gap in X larger
        /// than ten times the gap in Y can still override row order.
        /// </summary>
        private void SortFoundCaps()
        {
            var n = _foundCircles.Length;
            do
            {
                for (var i = 0; i < n - 1; i++)
                {
                    if ((10 * _foundCircles[i].Center.Y + _foundCircles[i].Center.X) > (10 * _foundCircles[i + 1].Center.Y + _foundCircles[i + 1].Center.X))
                    {
                        var temp = _foundCircles[i];
                        _foundCircles[i] = _foundCircles[i + 1];
                        _foundCircles[i + 1] = temp;
                    }
                }
                n--;
            } while (n > 1);
        }
    }
}
